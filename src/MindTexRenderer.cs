/*
 * Declares combinable GUI anchor flags and a struct that groups two buffer ids with an element
 * count.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using System.Drawing.Imaging;
using Matrix4 = OpenTK.Matrix4;

namespace MindTexPro
{
    [Flags]
    public enum GLGuiAnchor
    {
        None = 0,
        Left = (1 << 0),
        Right = (1 << 1),
        Top = (1 << 2),
        Bottom = (1 << 3),

        /// <summary>
        /// The resize modes use bits separate from the edge flags, so they combine with them in one
        /// value.
        /// </summary>
        VResizePercent = (1 << 4),
        VResizeConstant = (1 << 5),

        HResizePercent = (1 << 6),
        HResizeConstant = (1 << 7)
    }

    public struct GLVbo
    {
        public int VboID;
        public int EboID;
        public int NumElements;
    }    
}
