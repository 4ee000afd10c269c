// Stand-in for the image half of Windows Forms' Clipboard, which Mono's X11 clipboard does not carry.
// It sits in MindTex's own namespace, so the program's Clipboard calls reach it, and it hands the
// image on to the X clipboard as PNG through xclip.
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace MindTexPro
{
    public static class Clipboard
    {
        public static void SetImage(Image image)
        {
            using MemoryStream png = new MemoryStream();
            image.Save(png, ImageFormat.Png);
            using Process xclip = Xclip("-i");
            png.WriteTo(xclip.StandardInput.BaseStream);
            xclip.StandardInput.Close();
            xclip.WaitForExit();
        }

        /// <summary>
        /// Null when the clipboard offers no PNG. A clipboard that Mono itself owns can't answer
        /// while its UI thread waits here, so the wait is cut short.
        /// </summary>
        public static Image GetImage()
        {
            MemoryStream png = new MemoryStream();
            using Process xclip = Xclip("-o");
            Task copy = xclip.StandardOutput.BaseStream.CopyToAsync(png);
            xclip.StandardError.ReadToEndAsync();
            if (!xclip.WaitForExit(1000))
            {
                xclip.Kill();
                return null;
            }
            copy.Wait();
            if (xclip.ExitCode != 0 || png.Length == 0)
                return null;
            png.Position = 0;
            return Image.FromStream(png);
        }

        static Process Xclip(string direction) => Process.Start(new ProcessStartInfo("xclip", "-selection clipboard -t image/png " + direction)
        {
            UseShellExecute = false,
            RedirectStandardInput = direction == "-i",
            RedirectStandardOutput = direction == "-o",
            RedirectStandardError = direction == "-o"
        });
    }
}
