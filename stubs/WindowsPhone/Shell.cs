// Stand-in for the phone's Start screen (Microsoft.Phone.Shell): the app's secondary tiles, kept in a
// file of the console phone so that they outlive a run. Creating a tile leaves the app for the Start
// screen, as the phone does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }

        public int? Count { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public Uri BackBackgroundImage { get; set; }
    }

    public class ShellTile
    {
        [JsonConstructor]
        internal ShellTile()
        {
        }

        [JsonInclude]
        public Uri NavigationUri { get; internal set; }

        [JsonInclude]
        internal StandardTileData Data { get; set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            // Only the app's Tiles list comes back here, so the app's own primary tile is absent,
            // unlike the phone, whose ActiveTiles always starts with the application tile.
            get { return ConsolePhone.Phone.Current.Tiles.ToList(); }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (ConsolePhone.Phone.Current.Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
            {
                throw new InvalidOperationException("Tiles can only be created once for each URI.");
            }
            var tile = new ShellTile { NavigationUri = navigationUri, Data = new StandardTileData() };
            tile.Data = Merge(tile.Data, (StandardTileData)initialData);
            ConsolePhone.Phone.Current.Tiles.Add(tile);
            ConsolePhone.Phone.Current.SaveTiles();
            ConsolePhone.Phone.Current.ShowStartScreen();
        }

        public void Delete()
        {
            ConsolePhone.Phone.Current.Tiles.Remove(this);
            ConsolePhone.Phone.Current.SaveTiles();
        }

        /// <summary>
        /// The fields of the data that are set replace the tile's.
        /// </summary>
        public void Update(ShellTileData data)
        {
            Data = Merge(Data, (StandardTileData)data);
            ConsolePhone.Phone.Current.SaveTiles();
        }

        private static StandardTileData Merge(StandardTileData tile, StandardTileData data)
        {
            return new StandardTileData
            {
                Title = data.Title ?? tile.Title,
                BackgroundImage = data.BackgroundImage ?? tile.BackgroundImage,
                Count = data.Count ?? tile.Count,
                BackTitle = data.BackTitle ?? tile.BackTitle,
                BackContent = data.BackContent ?? tile.BackContent,
                BackBackgroundImage = data.BackBackgroundImage ?? tile.BackBackgroundImage
            };
        }

        public override string ToString()
        {
            return string.Format("\"{0}\" {1} {2}", Data.Title, Data.BackgroundImage, NavigationUri.OriginalString.Replace("\n", "\\n"));
        }
    }
}
