// Stand-in for Magick.NET's System.Drawing companion package (not served by NuGet): the two
// conversions MindTex calls, done through Magick.NET's own PNG reading and writing.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ImageMagick
{
    public static class MagickBitmapConversions
    {
        public static Bitmap ToBitmap(this MagickImage image)
        {
            using MemoryStream stream = new MemoryStream();
            image.Write(stream, MagickFormat.Png32);
            stream.Position = 0;
            using Bitmap decoded = new Bitmap(stream);
            return new Bitmap(decoded);
        }

        public static MagickImage ToMagickImage(this Bitmap bitmap)
        {
            using MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return new MagickImage(stream);
        }
    }
}
