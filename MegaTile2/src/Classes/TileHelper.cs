/*
 * Pins, updates and removes phone start-screen secondary tiles that belong to one piece of a mega
 * tile. Each tile is found again by searching the navigation URI of every active tile for the tile
 * ID and mega-tile name, so GetUrl and GetShellTile must agree on the query-string layout.
 * CreateSecondaryTile and Update build the same URI and StandardTileData and then delete, create
 * or update the matching ShellTile. Nothing is stored between calls; every lookup reads
 * ShellTile.ActiveTiles again.
 */
using System;
using System.Linq;
using Microsoft.Phone.Shell;
using System.IO;

namespace MegaTile2.Classes
{
    public class TileHelper
    {
        /// <summary>
        /// Query-string keys shared by the tile URI builder and the lookup; changing one breaks
        /// matching of tiles pinned earlier.
        /// </summary>
        public const string MEGA_TILE_QUERYSTRING_KEY = "MegaTile";
        public const string TILE_ID_QUERYSTRING_KEY = "FromTile";
        public const string EXTRA_DATA_QUERYSTRING_KEY = "Data";

        /// <summary>
        /// Determines if a secondary Tile for this Item exists
        /// </summary>
        public static bool Exists(string tileID, string megaTileName)
        {
            // A match is any active tile whose URI holds both the tile ID and the mega-tile name,
            // as GetShellTile checks.
            if (GetShellTile(tileID, megaTileName) == null)
                return false;
            return true;
        }

        private static ShellTile GetShellTile(string tileId, string megaTileName)
        {
            // Returns the first matching tile or null; any further duplicates are not seen.
            return ShellTile.ActiveTiles.FirstOrDefault(a => 
                {
                    string uri = a.NavigationUri.ToString();
                    // The trailing "&" stops partial matches: for ID "3" the search text is
                    // "FromTile=3&", which "FromTile=13&" does not contain. Both values are
                    // followed by another parameter in GetUrl, so the "&" is always there.
                    return uri.Contains(TILE_ID_QUERYSTRING_KEY + "=" + tileId + "&") && uri.Contains(MEGA_TILE_QUERYSTRING_KEY + "=" + megaTileName + "&");
                });
        }

        public static void CreateSecondaryTile(string tileID, string megaTileName, Models.ValidActions action, string fileNameInIsoStore, string data, string displayText)
        {
            // The old tile is looked up before the new one is created, so an existing pin for this
            // piece is replaced rather than duplicated.
            ShellTile shellTile = GetShellTile(tileID, megaTileName);
            Uri uri = GetUrl(tileID, megaTileName, action, fileNameInIsoStore, data);
            StandardTileData standardTileData = GetTileData(fileNameInIsoStore, action, data, displayText);

            //if the shellTile exists, then delete it so we can create a new one (we cant update because the query string is different)
            if (shellTile != null)
            {
                shellTile.Delete();
            }

            ShellTile.Create(uri, standardTileData);
        }

        private static Uri GetUrl(string tileID, string megaTileName, Models.ValidActions action, string fileNameInIsoStore, string data="")
        {
            string linkString = "/CallbackHandler.xaml";
            // The last pair is written as {8}={7}, giving the Data key and then the data. For ID
            // "3" and name "Sky" this yields
            // "/CallbackHandler.xaml?FromTile=3&Image=...&Task=...&MegaTile=Sky&Data=...".
            string url = string.Format("{0}?{1}={2}&Image={3}&Task={4}&{5}={6}&{8}={7}", linkString, TILE_ID_QUERYSTRING_KEY, tileID, fileNameInIsoStore, action.ToString(), MEGA_TILE_QUERYSTRING_KEY, megaTileName, data, EXTRA_DATA_QUERYSTRING_KEY);
            Uri uri = new Uri(url, UriKind.Relative);
            return uri;
        }

        private static StandardTileData GetTileData(string fileNameInIsoStore, Models.ValidActions action, string extraData, string displayText)
        {
            // The front image is read from isolated storage through the "isostore:" scheme, so the
            // file must already be saved under fileNameInIsoStore. The back of the tile uses the
            // packaged Blue.jpg.
            StandardTileData standardTileData = new StandardTileData
            {
                BackgroundImage = new Uri("isostore:" + fileNameInIsoStore, UriKind.Absolute),
                Title = displayText,
                Count = 0, // 0 = no count
                BackTitle = "",
                BackContent = "",
                BackBackgroundImage =  new Uri("Blue.jpg", UriKind.Relative) 
            };

            return standardTileData;
        }

        public static void Delete(string tileID, string megaTileName)
        {
            // Does nothing when no matching tile is pinned.
            ShellTile shellTile = GetShellTile(tileID, megaTileName);
            if (shellTile != null)
            {
                shellTile.Delete();
            }
        }

        internal static void Update(string tileID, string megaTileName, string fileNameInIsoStore, Models.ValidActions action, string extraData, string displayText)
        {
            // Tiles that are not pinned are left alone; Update never creates one.
            ShellTile shellTile = GetShellTile(tileID, megaTileName);
            //the querystring is part of the check to see if a tile exists, thus a changed querystring needs a delete and create instead of an update
            if (shellTile != null)
            {
                Uri uri = GetUrl(tileID, megaTileName, action, fileNameInIsoStore, extraData);
                StandardTileData standardTileData = GetTileData(fileNameInIsoStore, action, extraData, displayText);
                // The strings are equal only when the action, image and data are unchanged, so
                // only the image and title need refreshing.
                if (uri.ToString().Equals(shellTile.NavigationUri.ToString()))
                {
                    shellTile.Update(standardTileData);
                }
                else
                {
                    shellTile.Delete();
                    ShellTile.Create(uri, standardTileData);
                }
            }
        }
    }
}
