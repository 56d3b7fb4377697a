/*
 * On load, writes a default settings file. An empty UserCollection is serialized to XML, echoed to
 * the console and saved as Settings.xml in a Garlerel folder under local application data. Any file
 * already there is replaced.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Xml.Serialization;
using System.Xml.Linq;

using Garlerel;
using Garlerel.User;

namespace Garlerel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UserCollection users = new UserCollection();
            XDocument doc = Serialize<UserCollection>(users);
            Console.WriteLine(doc.ToString());

            string garlerelFolder = Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData) + "\\Garlerel\\";

            if (Directory.Exists(garlerelFolder) == false)
            {
                DirectoryInfo directoryInfo = Directory.CreateDirectory(garlerelFolder);
                // Sets the new folder's attributes to Normal.
                File.SetAttributes(directoryInfo.FullName, FileAttributes.Normal);
            }

            doc.Save(garlerelFolder + "\\Settings.xml");
        }

        static XDocument Serialize<T>(T source)
        {
            XDocument document = new XDocument();
            XmlSerializer xs = new XmlSerializer(typeof(T));
            XmlWriter xmlWriter = document.CreateWriter();

            xs.Serialize(xmlWriter, source);
            // Closing the writer flushes it, so the serialized content is in the document before
            // the document is returned.
            xmlWriter.Close();

            return document;
        }
    }
}
