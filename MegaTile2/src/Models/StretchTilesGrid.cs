/*
 * Grid variant that splits the source image evenly into MaxX by MaxY cells and scales each cell to
 * a square tile, stretching cells that are not square.
 */
using MegaTile2.Classes;

namespace MegaTile2.Models
{
    public class StretchTilesGrid : TilesGrid
    {
        public StretchTilesGrid()
            : base()
        { 

        }

        public StretchTilesGrid(TileSizes size, string megaTileName, bool saveToIsoStore)
            : base(size.X, size.Y, megaTileName, saveToIsoStore) 
        {

        }

        public override System.Windows.Media.Imaging.WriteableBitmap CreateTile(System.Windows.Media.Imaging.WriteableBitmap sourceImage, int targetImageSize, int x, int y)
        {
            // Integer division drops leftover pixels: 481 pixels over 2 columns gives 240-pixel
            // cells, and the last pixel column is unused.
            int croppedX = sourceImage.PixelWidth / MaxX;
            int croppedY = sourceImage.PixelHeight / MaxY;

            var cropImageSmall = ImageHelper.Crop(sourceImage, (x * croppedX), (y * croppedY), croppedX, croppedY);
            cropImageSmall = ImageHelper.Resize(cropImageSmall, targetImageSize, targetImageSize, true);
            return cropImageSmall;
        }
    }
}
