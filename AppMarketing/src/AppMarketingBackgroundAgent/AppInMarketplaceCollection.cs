using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml.Linq;

namespace AppMarketingBackgroundAgent
{
    /// <summary>
    /// The apps of the catalogue AppsInMarketplace.xml in isolated storage, where
    /// AppInMarketplaceNoFileHelper.EnsureMarketplaceFileExists puts it.
    /// </summary>
    public class AppInMarketplaceCollection : ObservableCollection<AppInMarketplace>
    {
        private const string XML_FILE_NAME = @"AppsInMarketplace\AppsInMarketplace.xml";

        public AppInMarketplaceCollection(IEnumerable<AppInMarketplace> apps)
            : base(apps)
        {
        }

        public static AppInMarketplaceCollection Load()
        {
            return new AppInMarketplaceCollection(AllApps);
        }

        /// <summary>
        /// Every app in the catalogue; none while there is no catalogue. An image's path is built as
        /// EnsureMarketplaceFileExists builds it: its resource name in the catalogue's folder.
        /// </summary>
        public static IEnumerable<AppInMarketplace> AllApps
        {
            get
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(XML_FILE_NAME))
                    {
                        return Enumerable.Empty<AppInMarketplace>();
                    }
                    using (var stream = store.OpenFile(XML_FILE_NAME, FileMode.Open, FileAccess.Read))
                    {
                        return XDocument.Load(stream).Root.Elements("App").Select(a => new AppInMarketplace
                            {
                                MarketplaceId = new Guid((string)a.Attribute("MarketplaceId")),
                                Name = (string)a.Attribute("Name"),
                                Description = (string)a.Attribute("Description"),
                                ImageUrlInIsolatedStorage = Path.Combine(Path.GetDirectoryName(XML_FILE_NAME), (string)a.Attribute("Image"))
                            }).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// The running app is the one whose marketplace id is the ProductID of its manifest.
        /// </summary>
        public static bool IsCurrentApp(AppInMarketplace app)
        {
            return app.MarketplaceId == new Guid(PhoneHelper.GetAppAttribute("ProductID"));
        }
    }
}
