/*
 * Enumerations for log severity, texture map kinds, single-channel selectors, channel bit masks
 * and layer blend modes, shared across the program.
 */
using System;

namespace MindTexPro
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }

    public enum MapType
    {
        Custom,
        Diffuse,
        Normal,
        Height,
        Specular,
        Gloss,
        Glow,
        ReflectiveMask,
        AmbientOcclusion,

        /// <summary>
        /// This is a count sentinel rather than a map kind: values start at 0, so it equals the
        /// nine kinds above.
        /// </summary>
        NumMapTypes
    }

    public enum TextureChannel
    {
        One         = -2,
        Blank       = -1,

        R           = 0,
        G           = 1,
        B           = 2,
        A           = 3
    }

    [Flags]
    public enum TextureChannelFlags
    {
        None = 0,
        R = (1 << 0),
        G = (1 << 1),
        B = (1 << 2),
        A = (1 << 3),
        RGB         = (R | G | B),
        /// <summary>
        /// All is 15, with all four channel bits set.
        /// </summary>
        All         = (RGB | A)
    }

    public enum LayerBlendType
    {
        Normal,
        Multiply,
    }
}
