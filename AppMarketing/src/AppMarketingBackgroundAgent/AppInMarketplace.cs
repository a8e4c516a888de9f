using System;

namespace AppMarketingBackgroundAgent
{
    /// <summary>
    /// One of the maker's apps in the marketplace, as the catalogue AppsInMarketplace.xml describes it.
    /// </summary>
    public class AppInMarketplace
    {
        public Guid MarketplaceId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Where the app's picture is in isolated storage, beside the catalogue.
        /// </summary>
        public string ImageUrlInIsolatedStorage { get; set; }
    }
}
