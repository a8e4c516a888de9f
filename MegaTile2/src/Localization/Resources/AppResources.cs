/*
 * Hard-coded English strings that XAML reaches through LocalizedStrings.LocalizedResources; each
 * property returns a constant, so the text does not change with the phone's culture.
 */
namespace MegaTile2.Localization.Resources
{
    /// <summary>
    /// The app's strings (English).
    /// </summary>
    public class AppResources
    {
        public string ApplicationTitle
        {
            get { return "MEGA TILE"; }
        }

        public string MegatileTitle
        {
            get { return "mega tile"; }
        }

        public string MegatileSubtitle
        {
            get { return "new"; }
        }

        public string Purchase2
        {
            get { return "purchase"; }
        }

        public string TileSizesTitle
        {
            get { return "tile size"; }
        }

        public string ThemeBackground
        {
            get { return "theme"; }
        }

        public string CustomColor
        {
            get { return "custom colour"; }
        }
    }
}
