namespace MegaTile2.Models
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using MegaTile2.Classes;

    /// <summary>
    /// Pads the source picture to the grid's shape with a background colour, then cuts it into
    /// equal square pieces.
    /// </summary>
    public class CenterTilesGrid : TilesGrid
    {
        private Color backgroundColor;

        public CenterTilesGrid()
        {
        }

        public CenterTilesGrid(TileSizes size, string megaTileName, Color backgroundColor, bool saveToIsoStore)
            : base(size.X, size.Y, megaTileName, saveToIsoStore)
        {
            this.backgroundColor = backgroundColor;
        }

        public override WriteableBitmap CreateTile(WriteableBitmap sourceImage, int targetImageSize, int x, int y)
        {
            // Integer division drops any remainder, so up to MaxX-1 columns and MaxY-1 rows of
            // pixels at the right and bottom are never used.
            var xStep = sourceImage.PixelWidth / MaxX;
            var yStep = sourceImage.PixelHeight / MaxY;

            var croppedImage = ImageHelper.Crop(sourceImage, x * xStep, y * yStep, xStep, yStep);

            // Each piece is xStep by yStep but is scaled to a square, so pieces only stay
            // undistorted when the padded image already matches the grid's shape.
            croppedImage = ImageHelper.Resize(croppedImage, targetImageSize, targetImageSize, true);
            return croppedImage;
        }

        public override WriteableBitmap PreProcessSourceImage(WriteableBitmap sourceImage)
        {
            WriteableBitmap result;

            // For a 4x2 grid aspectRatio is 2.0 and aspectRatioFlipped is 0.5.
            var aspectRatio = (double)MaxX / (double)MaxY;
            var aspectRatioFlipped = (double)MaxY / (double)MaxX;

            // Each side is kept or grown to the grid's ratio, so the whole source fits inside; a
            // square source takes the else branch.
            if (sourceImage.PixelWidth > sourceImage.PixelHeight)
            {
                if (aspectRatio <= 1)
                {
                    result = ImageHelper.PadTo(sourceImage, sourceImage.PixelWidth, (int)(sourceImage.PixelWidth * aspectRatioFlipped),
                        backgroundColor, this.SaveToIsoStore);
                }
                else
                {
                    // Landscape source on a wide grid: keep the height; 1000x600 on 4x2 asks for
                    // 1200x600, and a 1000x400 panorama keeps its width and asks for 1000x500.
                    result = ImageHelper.PadTo(sourceImage, Math.Max(sourceImage.PixelWidth, (int)(sourceImage.PixelHeight * aspectRatio)), Math.Max(sourceImage.PixelHeight, (int)(sourceImage.PixelWidth * aspectRatioFlipped)),
                        backgroundColor, this.SaveToIsoStore);
                }
            }
            else
            {
                if (aspectRatioFlipped <= 1)
                {
                    // Portrait source on a wide grid: keep the height; 600x1000 on 2x1 asks for
                    // 2000x1000.
                    result = ImageHelper.PadTo(sourceImage, (int)(sourceImage.PixelHeight * aspectRatio), sourceImage.PixelHeight,
                        backgroundColor, this.SaveToIsoStore);
                }
                else
                {
                    // Portrait source on a tall grid: 600x1000 on 2x4 asks for 600x1200, and a
                    // 400x1000 source keeps its height and asks for 500x1000.
                    result = ImageHelper.PadTo(sourceImage, Math.Max(sourceImage.PixelWidth, (int)(sourceImage.PixelHeight * aspectRatio)), Math.Max(sourceImage.PixelHeight, (int)(sourceImage.PixelWidth * aspectRatioFlipped)),
                        backgroundColor, this.SaveToIsoStore);
                }
            }

            return result;
        }
    }
}
