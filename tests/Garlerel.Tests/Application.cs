/*
 * Test stand-in for the member of WPF's Application that src/API/Calls.cs calls: Current.FindResource,
 * answering with the sys:String resources of src/App.xaml, so that the tests use the program's own
 * call templates and rootURL. A test may point a resource elsewhere through Resources.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        public static Application Current { get; } = new Application();

        public Dictionary<object, object> Resources { get; } = XElement.Load(Path.Combine(AppContext.BaseDirectory, "App.xaml"))
            .Descendants().Where(resource => resource.Attribute(Xaml + "Key") != null)
            .ToDictionary(resource => (object)(string)resource.Attribute(Xaml + "Key"), resource => (object)resource.Value);

        public object FindResource(object resourceKey)
        {
            return Resources[resourceKey];
        }
    }
}
