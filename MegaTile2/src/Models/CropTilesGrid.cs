using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using MegaTile2.Classes;

namespace MegaTile2.Models
{
    public class CropTilesGrid : TilesGrid
    {
        public CropTilesGrid()
            : base()
        {
        }

        /// <summary>
        /// Class that simply creates a megatile image from the given image that fully fills the megatile
        /// </summary>
        /// <param name="size">size object to determine the properties of the megatile</param>
        /// <param name="megaTileName">name of the megatile fromthe view model</param>
        /// <param name="saveToIsoStore"></param>
        public CropTilesGrid(TileSizes size, string megaTileName, bool saveToIsoStore)
            : base(size.X, size.Y, megaTileName, saveToIsoStore)
        {
        }

        /// <summary>
        /// Crops out the grid cell of the tile from the source image and resizes it to a square
        /// of the target size.
        /// </summary>
        /// <param name="sourceImage">source image to use to crop from</param>
        /// <param name="targetImageSize">image size to hold the tile</param>
        /// <param name="x">the horizontal grid position from the left for the tile (0 based index)</param>
        /// <param name="y">the vertical grid position from the top for the tile (0 based index)</param>
        /// <returns>WriteableBitmap tile (NOT jpeg) that can be saved to the backgrund agent location</returns>
        public override WriteableBitmap CreateTile(WriteableBitmap sourceImage, int targetImageSize, int x, int y)
        {
            // Integer division drops the leftover pixels, so with a 350-pixel-wide source and MaxX
            // of 3 each cell is 116 wide and the last 2 columns of pixels are never used.
            var width = sourceImage.PixelWidth / MaxX;
            var height = sourceImage.PixelHeight / MaxY;
            WriteableBitmap tile = ImageHelper.Crop(sourceImage,
                                                    x * width,
                                                    y * height,
                                                    width,
                                                    height);
            //tile is not sq
            tile = ImageHelper.Resize(tile, targetImageSize, targetImageSize, true);
            return tile;
        }

        /// <summary>
        /// Class that takes the given image and crops it around its center depending on the input image dimensions
        /// </summary>
        /// <param name="sourceImage">Source image used to produce the grid</param>
        public override WriteableBitmap PreProcessSourceImage(WriteableBitmap sourceImage)
        {
            WriteableBitmap croppedSource = null;
            // For a 2 by 4 grid tileRatio is 0.5 and inverseTileRatio is 2; exactly one of them is
            // below 1 unless the grid is square.
            var tileRatio = (double)MaxX / (double)MaxY;
            var inverseTileRatio = (double)MaxY / (double)MaxX;

            if (sourceImage.PixelWidth > sourceImage.PixelHeight)
            {
                if (tileRatio == 1)
                {
                    croppedSource = CropAroundCenter(sourceImage, sourceImage.PixelHeight, sourceImage.PixelHeight);
                }
                else if (tileRatio < 1) //requires too much Height, need to cut the width
                {
                    // With a 1000x600 source and tileRatio 0.5 this keeps a 300x600 centre strip.
                    croppedSource = CropAroundCenter(sourceImage, (int)(sourceImage.PixelHeight * tileRatio), sourceImage.PixelHeight);
                }
                else //requires too much width, cut the height
                {
                    // With a 1000x600 source and a 4 by 2 grid the full 1000 width is kept and the
                    // height is 1000 * 0.5 = 500; a source wider than the grid keeps its height.
                    croppedSource = CropAroundCenter(sourceImage, Math.Min(sourceImage.PixelWidth, (int)(sourceImage.PixelHeight * tileRatio)), Math.Min(sourceImage.PixelHeight, (int)(sourceImage.PixelWidth * inverseTileRatio)));
                }
            }
            else
            {
                if (inverseTileRatio == 1)
                {
                    // The height factor is width over height, so the result is width by width; for
                    // 600x1000 that is a 600x600 centre square.
                    croppedSource = CropAroundCenter(sourceImage, sourceImage.PixelWidth, (int)(sourceImage.PixelHeight * ((double)sourceImage.PixelWidth / sourceImage.PixelHeight)));
                }
                else if (inverseTileRatio < 1) //requires too much width, cut the height
                {
                    croppedSource = CropAroundCenter(sourceImage, sourceImage.PixelWidth, (int)(sourceImage.PixelWidth * inverseTileRatio));
                }
                else //requires too much height, need to cut the width
                {
                    // A source taller than the grid keeps its width instead of its height.
                    croppedSource = CropAroundCenter(sourceImage, Math.Min(sourceImage.PixelWidth, (int)(sourceImage.PixelHeight * tileRatio)), Math.Min(sourceImage.PixelHeight, (int)(sourceImage.PixelWidth * inverseTileRatio)));
                }
            }
            return croppedSource;
        }

        /// <summary>
        /// Crops out a new image around the center of the image, a new size needs to be given
        /// </summary>
        /// <param name="bmp">The image to crop</param>
        /// <param name="newWidth">The new width of the image</param>
        /// <param name="newHeight">The new Height of the image</param>
        /// <returns>A new bitmap image of the specified size</returns>
        private WriteableBitmap CropAroundCenter(WriteableBitmap bmp, int newWidth, int newHeight)
        {
            // Each pixel is one int in Pixels, so byte offsets for BlockCopy are pixel offsets
            // times four.
            const int bytesPerPixel = 4;
            var width = bmp.PixelWidth;
            var height = bmp.PixelHeight;
            // Halving the surplus on each side centres the crop; an odd surplus leaves the extra
            // pixel on the right or bottom.
            var startPixelX = (width - newWidth) / 2;
            var startPixelY = (height - newHeight) / 2;
            // A requested size larger than the source gives a negative start, which is clamped to
            // the top or left edge.
            if (startPixelY < 0)
            {
                startPixelY = 0;
            }
            if (startPixelX < 0)
            {
                startPixelX = 0;
            }
            var croppedBmp = new WriteableBitmap(newWidth, newHeight);

            for (int i = 0; i < newHeight; ++i)
            {
                // sourceIndex is the byte offset of the first kept pixel of source row
                // startPixelY + i; each row is copied whole in one block.
                var sourceIndex = (((startPixelY + i) * width) + startPixelX) * bytesPerPixel;
                var croppedIndex = i * newWidth * bytesPerPixel;
                Buffer.BlockCopy(bmp.Pixels, sourceIndex, croppedBmp.Pixels, croppedIndex, newWidth * bytesPerPixel);
            }
            return croppedBmp;
        }
    }
}
