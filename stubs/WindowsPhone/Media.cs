// Stand-in for the phone's pictures (System.Windows.Media, System.Windows.Media.Imaging,
// Microsoft.Phone.PictureDecoder) and for ImageTools' PNG writing. Pixels are premultiplied ARGB ints,
// as on the phone; pictures are decoded by StbImageSharp and PNG is written by StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageTools.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// "#AARRGGBB" or "#RRGGBB".
        /// </summary>
        internal static Color Parse(string text)
        {
            var value = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
            if (text.Length == 7)
            {
                value |= 0xFF000000;
            }
            return FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public abstract class ImageSource
    {
    }

    public abstract class Transform
    {
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal int[] Buffer { get; set; }

        public int PixelWidth { get; protected set; }

        public int PixelHeight { get; protected set; }

        /// <summary>
        /// Decodes a picture (JPEG, PNG...) into premultiplied ARGB pixels.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            var image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            Buffer = new int[image.Width * image.Height];
            for (int i = 0; i < Buffer.Length; i++)
            {
                int a = image.Data[4 * i + 3];
                Buffer[i] = (a << 24) | (image.Data[4 * i] * a / 255 << 16) | (image.Data[4 * i + 1] * a / 255 << 8) | image.Data[4 * i + 2] * a / 255;
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        /// <summary>
        /// Only the URI is stored and no picture is loaded, so PixelWidth and PixelHeight stay 0
        /// and Buffer stays null; Silverlight's BitmapImage loads the picture from UriSource.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Buffer = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels
        {
            get { return Buffer; }
        }

        /// <summary>
        /// Draws an Image's picture onto these pixels, moved by the transform, over what is there.
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
            // Only an Image is drawn here, and another element makes this cast throw. Only a
            // TranslateTransform moves the picture, and any other transform, or null, counts as no
            // move. Silverlight renders any UIElement with any transform. Pixels that fall outside
            // either bitmap are skipped.
            var source = ((Image)element).Source as BitmapSource;
            var offset = transform as TranslateTransform ?? new TranslateTransform();
            int dx = (int)offset.X, dy = (int)offset.Y;
            for (int y = Math.Max(0, -dy); y < source.PixelHeight && y + dy < PixelHeight; y++)
            {
                for (int x = Math.Max(0, -dx); x < source.PixelWidth && x + dx < PixelWidth; x++)
                {
                    int over = source.Buffer[y * source.PixelWidth + x];
                    int index = (y + dy) * PixelWidth + x + dx;
                    Buffer[index] = Over(over, Buffer[index]);
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub, while Silverlight's Invalidate asks for the bitmap to be
        /// redrawn; here readers take Pixels directly.
        /// </summary>
        public void Invalidate()
        {
        }

        private static int Over(int top, int bottom)
        {
            int keep = 255 - (int)((uint)top >> 24);
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                result |= (((top >> shift) & 255) + ((bottom >> shift) & 255) * keep / 255) << shift;
            }
            return result;
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            var decoded = new BitmapImage();
            decoded.SetSource(source);
            var bitmap = new WriteableBitmap(decoded.PixelWidth, decoded.PixelHeight);
            Array.Copy(decoded.Buffer, bitmap.Pixels, bitmap.Pixels.Length);
            return bitmap;
        }
    }
}

namespace ImageTools
{
    /// <summary>
    /// A picture as straight (not premultiplied) RGBA bytes.
    /// </summary>
    public class ExtendedImage
    {
        internal int Width { get; set; }

        internal int Height { get; set; }

        internal byte[] Pixels { get; set; }
    }

    public static class ImageExtensions
    {
        public static ExtendedImage ToImage(this WriteableBitmap bitmap)
        {
            var pixels = new byte[bitmap.Pixels.Length * 4];
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                int pixel = bitmap.Pixels[i];
                int a = (int)((uint)pixel >> 24);
                for (int channel = 0; channel < 3; channel++)
                {
                    pixels[4 * i + channel] = (byte)(a == 0 ? 0 : Math.Min(255, ((pixel >> (16 - 8 * channel)) & 255) * 255 / a));
                }
                pixels[4 * i + 3] = (byte)a;
            }
            return new ExtendedImage { Width = bitmap.PixelWidth, Height = bitmap.PixelHeight, Pixels = pixels };
        }

        /// <summary>
        /// Writes the picture with the added encoder that takes the file name's extension.
        /// </summary>
        public static void WriteToStream(this ExtendedImage image, Stream stream, string fileName)
        {
            var extension = Path.GetExtension(fileName).TrimStart('.');
            var encoder = Encoders.Added.FirstOrDefault(e => string.Equals(e.Extension, extension, StringComparison.OrdinalIgnoreCase));
            if (encoder == null)
            {
                throw new NotSupportedException("No encoder for " + fileName);
            }
            encoder.Encode(image, stream);
        }
    }
}

namespace ImageTools.IO
{
    public interface IImageEncoder
    {
        string Extension { get; }

        void Encode(ExtendedImage image, Stream stream);
    }

    public static class Encoders
    {
        internal static readonly List<IImageEncoder> Added = new List<IImageEncoder>();

        public static void AddEncoder<TEncoder>() where TEncoder : IImageEncoder, new()
        {
            if (!Added.OfType<TEncoder>().Any())
            {
                Added.Add(new TEncoder());
            }
        }
    }
}

namespace ImageTools.IO.Png
{
    public class PngEncoder : IImageEncoder
    {
        public string Extension
        {
            get { return "png"; }
        }

        public void Encode(ExtendedImage image, Stream stream)
        {
            new ImageWriter().WritePng(image.Pixels, image.Width, image.Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
