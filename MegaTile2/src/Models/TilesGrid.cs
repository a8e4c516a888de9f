/*
 * Grid of Tile objects for one MegaTile, stored as columns: the outer index is x and the inner
 * index is y. CreateTiles passes the source through a virtual preprocessing hook. It then cuts one
 * piece per cell with the virtual CreateTile and can write each piece as a PNG into isolated
 * storage. Other members pin the next unpinned tile, remove all tiles, or report whether every
 * tile is pinned.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using MegaTile2.Classes;

namespace MegaTile2.Models
{
    public class TilesGrid : ObservableCollection<ObservableCollection<Tile>>
    {
        public TilesGrid() { }

        public TilesGrid(int x, int y, string megaTileName, bool saveToIsoStore)
        {
            MaxX = x;
            MaxY = y;

            for (int i = 0; i < x; i++)
            {
                var column = new ObservableCollection<Tile>();
                for (int j = 0; j < y; j++)
                {
                    // Only tiles in column 0 get TilePosition.LeftEdge.
                    var tilePosition = i == 0 ? TilePosition.LeftEdge : TilePosition.RightEdge;
                    var tile = new Tile(i, j, megaTileName, tilePosition);
                    column.Add(tile);
                }
                // Each column is wrapped in a new collection built from the one just filled.
                Add(new ObservableCollection<Tile>(column));
            }
            SaveToIsoStore = saveToIsoStore;
        }

        public TilesGrid(TileSizes size, string megaTileName, bool saveToIsoStore)
            : this(size.X, size.Y, megaTileName, saveToIsoStore)
        {
        }

        /// <summary>
        /// Gets or sets the maximum x position.
        /// </summary>
        /// <value>The maximum x position.</value>
        public int MaxX { get; set; }

        /// <summary>
        /// Gets or sets the maximum y position.
        /// </summary>
        /// <value>The maximum y position.</value>
        public int MaxY { get; set; }

        protected bool SaveToIsoStore { get; set; }

        /// <summary>
        /// Throws TileGridException only when x exceeds MaxX or y exceeds MaxY; negative values are
        /// not checked.
        /// </summary>
        private void ValidatePosition(int x, int y)
        {
            if (x > MaxX)
                throw new TileGridException(string.Format("Index out of range. Index requested {0}, grid has a maximum of {1} items", x, MaxX));
            if (y > MaxY)
                throw new TileGridException(string.Format("Index out of range. Index requested {0}, grid has a maximum of {1} items", y, MaxY));
        }

        /// <summary>
        /// For each cell, the tile's Action is reset to None and it gets a new image. When
        /// SaveToIsoStore is set, the image is written to
        /// Shared/ShellContent/{fileName}_{x}_{y}.png, with any existing file deleted first.
        /// </summary>
        public void CreateTiles(WriteableBitmap sourceImage, string fileName, TileFillMode fillMode = TileFillMode.Stretch, int imageSize = 173)
        {
            sourceImage = PreProcessSourceImage(sourceImage);

            using (var iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                for (int i = 0; i < MaxX; i++)
                {
                    for (int j = 0; j < MaxY; j++)
                    {
                        var tile = this.ElementAt(i).ElementAt(j);
                        tile.Action = ValidActions.None;
                        var output = CreateTile(sourceImage, imageSize, i, j);
                        tile.Image = output;

                        if (SaveToIsoStore)
                        {
                            tile.IsolatedStorageFileName = string.Format("Shared/ShellContent/{0}_{1}_{2}.png", fileName, i, j);
                            if (iso.FileExists(tile.IsolatedStorageFileName))
                                iso.DeleteFile(tile.IsolatedStorageFileName);
                            using (var stream = iso.CreateFile(tile.IsolatedStorageFileName))
                            {
                                output.SaveToPng(stream, tile.IsolatedStorageFileName);
                                stream.Close();
                            }
                        }
                    }
                }
            }
        }

        public virtual WriteableBitmap PreProcessSourceImage(WriteableBitmap sourceImage)
        {
            return sourceImage;
        }

        /// <summary>
        /// Splits the source into equal cells by integer division. A 700x350 source on a 3x2 grid
        /// gives 233x175 cells, so tile (2,1) crops from (466,175); the single leftover column is
        /// unused. Each piece is then resized to a square with interpolation.
        /// </summary>
        public virtual WriteableBitmap CreateTile(WriteableBitmap sourceImage, int targetImageSize, int x, int y)
        {
            var xOffset = sourceImage.PixelWidth / MaxX;
            var yOffset = sourceImage.PixelHeight / MaxY;

            //Take the srcImage and cut out the piece for this tile
            var cropedBmp = ImageHelper.Crop(sourceImage, x * xOffset, y * yOffset, xOffset, yOffset);
            //Resize the croped image to match the desired sizes
            cropedBmp = ImageHelper.Resize(cropedBmp, targetImageSize, targetImageSize, true);
            return cropedBmp;
        }

        /// <summary>
        /// Scans row by row and across columns within each row, pinning only the first tile not yet
        /// shown. A 2x2 grid is tried in the order (0,0), (1,0), (0,1), (1,1). An empty grid makes
        /// First() throw.
        /// </summary>
        public void AddNextTileAsSecondaryTile()
        {
            bool done = false;
            for (int i = 0; i < this.First().Count; i++)
            {
                foreach (var tileCollection in this)
                {
                    var tileToPin = tileCollection[i];
                    if (!tileToPin.IsShownOnHomeScreen)
                    {
                        tileToPin.AddAsSecondaryTile();
                        done = true;
                        break;
                    }
                }
                if (done)
                    break;
            }
        }

        public void DeleteAllSecondaryTiles()
        {
            foreach (var tileCollection in this)
            {
                foreach (var t in tileCollection)
                {
                    // Every tile image is deleted, but a secondary tile is deleted only for tiles
                    // currently shown.
                    t.DeleteTileImage();
                    if (t.IsShownOnHomeScreen)
                        t.DeleteSecondaryTile();
                }
            }
        }

        public bool AllTilesOnHomeScreen
        {
            // True for an empty grid, since All finds no counterexample.
            get { return this.SelectMany(c => c.Select(t => t)).All(b => b.IsShownOnHomeScreen); }
        }
    }
}
