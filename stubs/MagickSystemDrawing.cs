// Stand-in for Magick.NET's System.Drawing companion package (not served by NuGet): the two
// conversions MindTex calls, done through Magick.NET's own PNG reading and writing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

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

    /// <summary>
    /// Magick.NET's Linux native library carries its own copy of GLib, while libgdiplus has already
    /// loaded the system's; loaded the ordinary way, its GLib binds to the system's and aborts. It is
    /// loaded here first, keeping to its own symbols, and Magick.NET's later load finds it loaded.
    /// </summary>
    static class MagickNativeLoader
    {
        const int RTLD_NOW = 2, RTLD_DEEPBIND = 8;

        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string file, int mode);

        [ModuleInitializer]
        internal static void Load()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return;
            string arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libMagick.Native-Q8-" + arch + ".dll.so");
            if (File.Exists(path)) dlopen(path, RTLD_NOW | RTLD_DEEPBIND);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
