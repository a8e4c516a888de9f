using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace AppMarketingBackgroundAgent
{
    public static class PhoneHelper
    {
        /// <summary>
        /// An attribute of the App element of the running app's WMAppManifest.xml, such as Title,
        /// Version or ProductID.
        /// </summary>
        public static string GetAppAttribute(string attributeName)
        {
            using (var manifest = Application.GetResourceStream(new Uri("WMAppManifest.xml", UriKind.Relative)).Stream)
            {
                return XDocument.Load(manifest).Descendants("App").First().Attribute(attributeName).Value;
            }
        }
    }
}
