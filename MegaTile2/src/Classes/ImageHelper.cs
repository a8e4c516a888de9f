/*
 * Pixel helpers for WriteableBitmap images, which store one packed 32-bit int per pixel. Crop
 * copies a rectangle row by row. Resize scales by nearest-neighbour or alpha-weighted bilinear
 * sampling. Clear fills a bitmap with a premultiplied colour. PadTo uses Clear to paint a
 * background, then renders the source centred on top of it. SaveToPng encodes a bitmap to a stream
 * through ImageTools.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using ImageTools.IO.Png;
using ImageTools;
using ImageTools.IO;

namespace MegaTile2.Classes
{
    public static class ImageHelper
    {
        public static WriteableBitmap Crop(WriteableBitmap bmp, int x, int y, int width, int height)
        {
            const int bpp = 4; //Bytes Per Pixel

            int sourceWidth = bmp.PixelWidth;
            int sourceHeight = bmp.PixelHeight;

            // Only starts beyond the source give an empty 0x0 bitmap; a start exactly at the edge
            // passes and is clamped to zero width or height below.
            if (x > sourceWidth || y > sourceHeight)
                return new WriteableBitmap(0, 0);

            if (x < 0) x = 0;
            // Clamping keeps the copy inside the source, e.g. source width 100, x 80, width 40
            // gives width 20.
            if (x + width > sourceWidth) width = sourceWidth - x;
            if (y < 0) y = 0;
            if (y + height > sourceHeight) height = sourceHeight - y;

            var croppedBitmap = new WriteableBitmap(width, height);

            for (int r = 0; r < height; r++)
            {
                //Calculate byte offset for given x, y
                int sourceIndex = ((y + r) * sourceWidth + x) * bpp;
                // Pixels is an int array but BlockCopy counts bytes, so indexes are scaled by bpp.
                // For example, y 2, r 1, x 5 and source width 100 give a source index of
                // (3*100+5)*4 = 1220.
                int croppedIndex = r * width * bpp;
                Buffer.BlockCopy(bmp.Pixels, sourceIndex, croppedBitmap.Pixels, croppedIndex, width * bpp);
            }

            return croppedBitmap;
        }

        public static WriteableBitmap Resize(WriteableBitmap bmp, int width, int height, bool kUseInterpolation)
        {
            var outputBitmap = new WriteableBitmap(width, height);

            int[] Pixels = bmp.Pixels;
            int w = bmp.PixelWidth;
            int newPixelIndex;
            int Pixel;
            int h = bmp.PixelHeight;
            int[] NewPixels = outputBitmap.Pixels;
            // Source pixels per output pixel, e.g. 346 wide to 173 gives 2.0; output pixel j
            // samples source column (int)(j*2.0).
            float SourceX = ((float)w) / ((float)width);
            float SourceY = ((float)h) / ((float)height);

            float x_diff, y_diff, a_r, a_g, a_b, a_a;
            int x_ceil, x_floor, y_ceil, y_floor;
            float x_diff_2, y_diff_2, offset, offset_2, b_r, b_g, b_b, b_a, c_r, c_g, c_b, c_a, d_r, d_g, d_b, d_a;
            byte out_a = 0, out_r = 0, out_g = 0, out_b = 0;

            if (kUseInterpolation == false)
            {
                newPixelIndex = 0;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        x_ceil = (int)(((float)j) * SourceX);
                        y_ceil = (int)(((float)i) * SourceY);
                        NewPixels[newPixelIndex++] = Pixels[y_ceil * w + x_ceil];
                    }
                }
            }
            else
            {
                newPixelIndex = 0;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        x_ceil = (int)(((float)j) * SourceX);
                        y_ceil = (int)(((float)i) * SourceY);
                        // The "ceil" and "floor" values start out equal, both holding the
                        // truncated source position. Below, the floor pair is moved one step right
                        // and down to become the second sample, held at the last column or row.
                        x_floor = (int)(((float)j) * SourceX);
                        y_floor = (int)(((float)i) * SourceY);
                        // The fractional part becomes the blend weight. A position of 10.25
                        // weights column 10 by 0.75 and column 11 by 0.25.
                        x_diff = ((float)j) * SourceX - x_floor;
                        y_diff = ((float)i) * SourceY - y_floor;
                        x_diff_2 = 1 - x_diff;
                        y_diff_2 = 1 - y_diff;
                        x_floor = x_floor + 1 >= w ? x_floor : x_floor + 1;
                        y_floor = y_floor + 1 >= h ? y_floor : y_floor + 1;

                        Pixel = Pixels[y_ceil * w + x_ceil];
                        a_r = (byte)(Pixel >> 24);
                        a_g = (byte)(Pixel >> 16);
                        a_b = (byte)(Pixel >> 8);
                        a_a = (byte)Pixel;

                        Pixel = Pixels[y_ceil * w + x_floor];
                        b_r = (byte)(Pixel >> 24);
                        b_g = (byte)(Pixel >> 16);
                        b_b = (byte)(Pixel >> 8);
                        b_a = (byte)Pixel;

                        Pixel = Pixels[y_floor * w + x_ceil];
                        c_r = (byte)(Pixel >> 24);
                        c_g = (byte)(Pixel >> 16);
                        c_b = (byte)(Pixel >> 8);
                        c_a = (byte)Pixel;

                        Pixel = Pixels[y_floor * w + x_floor];
                        d_r = (byte)(Pixel >> 24);
                        d_g = (byte)(Pixel >> 16);
                        d_b = (byte)(Pixel >> 8);
                        d_a = (byte)Pixel;

                        offset = (x_diff_2 * a_r + x_diff * b_r);
                        offset_2 = (x_diff_2 * c_r + x_diff * d_r);
                        out_a = (byte)(y_diff_2 * offset + y_diff * offset_2);
                        if (out_a > 0)
                        {/*i figure this has something to do with alpha*/
                            // Each remaining channel is weighted by its pixel's top byte and then
                            // divided by the blended top byte. Pixels with a larger top byte
                            // therefore dominate the colour.
                            offset = x_diff_2 * a_g * a_r + x_diff * b_g * b_r;
                            offset_2 = x_diff_2 * c_g * c_r + x_diff * d_g * d_r;
                            out_r = (byte)((y_diff_2 * offset + y_diff * offset_2) / out_a);
                            offset = x_diff_2 * a_b * a_r + x_diff * b_b * b_r;
                            offset_2 = x_diff_2 * c_b * c_r + x_diff * d_b * d_r;
                            out_g = (byte)((y_diff_2 * offset + y_diff * offset_2) / out_a);

                            offset = x_diff_2 * a_a * a_r + x_diff * b_a * b_r;
                            offset_2 = x_diff_2 * c_a * c_r + x_diff * d_a * d_r;
                            out_b = (byte)((y_diff_2 * offset + y_diff * offset_2) / out_a);
                        }
                        else
                        {
                            // A fully transparent pixel keeps no colour from the pixel before it.
                            out_r = out_g = out_b = 0;
                        }
                        // Repacks the bytes with the top byte first; a top byte of 128 or more
                        // makes the int negative, which is still the correct bit pattern.
                        NewPixels[newPixelIndex] = (out_a << 24) + (out_r << 16) + (out_g << 8) + out_b;
                        newPixelIndex++;
                    }
                }
            }

            return outputBitmap;
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            // Clear with a color
            int neutralColor = (color.A + 1);
            int preColor = (color.A << 24) | ((byte)((color.R * neutralColor) >> 8) << 16)
                | ((byte)((color.G * neutralColor) >> 8) << 8) | ((byte)((color.B * neutralColor) >> 8) << 0);

            int[] pixels = bmp.Pixels;
            int width = bmp.PixelWidth;
            int height = bmp.PixelHeight;

            // Row length in bytes, because BlockCopy works on bytes.
            int stride = width * 4;

            int index = 0;

            // Only the first row is filled pixel by pixel; every later row is copied from rows
            // already filled.
            for (; index < width; index++)
            {
                pixels[index] = preColor;
            }

            int copyLength = 1;
            int row = 1;

            // Each pass copies the filled block and doubles it, so copyLength never exceeds the
            // filled rows. For height 5, the passes copy 1, 2 and then 1 rows, ending at row 5.
            while (row < height)
            {
                Buffer.BlockCopy(pixels, 0, pixels, row * stride, copyLength * stride);
                row += copyLength;
                copyLength = Math.Min(2 * copyLength, height - row);
            }
        }

        public static WriteableBitmap PadTo(WriteableBitmap bmp, int targetWidth, int targetHeight, Color backgroundColor, bool forceBackground)
        {
            int sourceWidth = bmp.PixelWidth;
            int sourceHeight = bmp.PixelHeight;

            var uiImage = new Image() { Source = bmp };

            var paddedImage = new WriteableBitmap(targetWidth, targetHeight);
            paddedImage.Clear(backgroundColor);

            var transform = new TranslateTransform();
            // Integer division runs before the conversion to double, so 173-100 gives an offset of
            // 36. A source larger than the target gets a negative offset and is clipped on both
            // sides.
            double xoffset = (targetWidth - sourceWidth) / 2;
            double yoffset = (targetHeight - sourceHeight) / 2;

            transform.X = xoffset;
            transform.Y = yoffset;

            // Rendering through an Image element draws the source over the cleared background;
            // Invalidate then refreshes the bitmap's pixels.
            paddedImage.Render(uiImage, transform);
            paddedImage.Invalidate();

            if (forceBackground && backgroundColor.A != 0)
            {
                int neutralColor = (backgroundColor.A + 1);
                int bgpreColor = (backgroundColor.A << 24) | ((byte)((backgroundColor.R * neutralColor) >> 8) << 16)
                    | ((byte)((backgroundColor.G * neutralColor) >> 8) << 8) | ((byte)((backgroundColor.B * neutralColor) >> 8) << 0);

                // Every pixel left exactly 0 after rendering is replaced with the premultiplied
                // background. This is skipped when the background alpha is 0, because the
                // replacement would also be 0.
                for (int i = 0; i < paddedImage.Pixels.Length; i++)
                {
                    var x = paddedImage.Pixels[i];
                    if (x == 0)
                    {
                        paddedImage.Pixels[i] = bgpreColor;
                    }
                }
            }

            return paddedImage;
        }

        public static void SaveToPng(this WriteableBitmap bmp, Stream targetStream, string fileName)
        {
            // The PNG encoder is registered on every call, before the bitmap is converted to an
            // ImageTools image and written out.
            Encoders.AddEncoder<PngEncoder>();
            ExtendedImage image = bmp.ToImage();
            ImageExtensions.WriteToStream(image, targetStream, fileName);
        }
    }
}
