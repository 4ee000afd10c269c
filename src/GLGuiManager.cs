/*
 * Root of the GL GUI tree, sized to the hosting GLControl. SetupProjection builds a pixel-space
 * orthographic matrix from the current bounds. Draw loads that matrix, turns off depth testing and
 * draws each child in list order, so later children paint over earlier ones.
 */
using System.Windows.Forms;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;


namespace MindTexPro
{
    public class GLGuiManager : GLGuiControl
    {
        Matrix4 guiOrthoMatrix;

        public GLGuiManager(GLControl parentControl)
        {
            BaseSetup(new Point(0, 0), parentControl.Size, GLGuiAnchor.Left | GLGuiAnchor.Top | GLGuiAnchor.VResizeConstant | GLGuiAnchor.HResizeConstant, GLGuiColorDesc.DefaultImage, true);
            parentGLControl = parentControl;
            startParentBounds = parentControl.Bounds;
        }
        public void SetupProjection()
        {
            // Top is 0 and bottom is Height, so y grows downward as in WinForms. The matrix holds
            // the bounds at the time of the call, so a change in bounds takes effect only after
            // this is called again.
            guiOrthoMatrix = Matrix4.CreateOrthographicOffCenter(0, bounds.Width, bounds.Height, 0, -1.0f, 1.0f);
        }
        public override void CleanUp()
        {
            base.CleanUp();
        }
        public override void Draw()
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref guiOrthoMatrix);
            GL.Disable(EnableCap.DepthTest);

            for (int i = 0; i < children.Count; i++)
            {
                children[i].Draw();
            }
        }
    }
}
