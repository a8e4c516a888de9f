using MegaTile2.Localization.Resources;

namespace MegaTile2
{
    /// <summary>
    /// Gives the XAML the app's strings, as the resource LocalizedStrings.
    /// </summary>
    public class LocalizedStrings
    {
        private static readonly AppResources localizedResources = new AppResources();

        public AppResources LocalizedResources
        {
            get { return localizedResources; }
        }
    }
}
