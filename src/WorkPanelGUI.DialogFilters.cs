using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using ImageMagick;

namespace MindTexPro
{
    public partial class WorkPanelGUI
    {
        // Used to remember the filterIndex for file open/save dialog boxes across panel instances,
        // so the file format the user selected in a given open/save dialog box is kept.
        private static int lastMapImageFormatFilterIndex = 0;
        private static int lastSkyboxImageFormatFilterIndex = 0;
        /// <summary>
        /// FilterIndex is 1-based, so 2 preselects the second filter entry rather than the first.
        /// </summary>
        private static int lastModelFormatFilterIndex = 2;
        private static int lastModelExportFormatFilterIndex = 2;
    }
}
