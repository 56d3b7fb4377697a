/*
 * Hosts a frame in a WPF window; the second constructor loads the given page URI into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Garlerel;

namespace Garlerel.Windows
{
    public partial class UserSetupWindow : Window
    {
        public UserSetupWindow()
        {
            InitializeComponent();
        }

        public UserSetupWindow(Uri page)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates pageFrame.
            pageFrame.Source = page;
        }
    }
}
