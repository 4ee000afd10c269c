// Stand-in for AssimpNet (not served by NuGet): only the members MindTex calls, handing the work
// to Debian's native libassimp (libassimp.so.5) through its C API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Assimp
{
    [Flags]
    public enum PostProcessSteps : uint
    {
        CalculateTangentSpace = 0x1,
        JoinIdenticalVertices = 0x2,
        Triangulate = 0x8,
        GenerateSmoothNormals = 0x40,
        SplitLargeMeshes = 0x80,
        ImproveCacheLocality = 0x800,
        FixInFacingNormals = 0x2000,
        GenerateUVCoords = 0x40000,
        OptimizeMeshes = 0x200000,
        OptimizeGraph = 0x400000,
        FlipUVs = 0x800000,
        FlipWindingOrder = 0x1000000,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3D
    {
        public float X, Y, Z;

        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public class AssimpException : Exception
    {
        public AssimpException(string message) : base(message) { }
    }

    public class ExportFormatDescription
    {
        public string FormatId { get; internal set; }
        public string Description { get; internal set; }
        /// <summary>Without the dot, e.g. "obj".</summary>
        public string FileExtension { get; internal set; }
    }

    public class Mesh
    {
        public List<Vector3D> Vertices = new List<Vector3D>();
        public List<Vector3D> Normals = new List<Vector3D>();
        public List<Vector3D> Tangents = new List<Vector3D>();
        public List<Vector3D>[] TextureCoordinateChannels = Enumerable.Range(0, Native.MaxTexCoords).Select(i => new List<Vector3D>()).ToArray();
        internal int[] indices;

        public int[] GetIndices() { return indices; }
    }

    /// <summary>
    /// Keeps the native scene it was read from; ExportFile writes the managed mesh data back into
    /// it, so changes made to Vertices, Normals and Tangents are what gets exported.
    /// </summary>
    public class Scene
    {
        public List<Mesh> Meshes = new List<Mesh>();
        internal IntPtr native;

        ~Scene() { if (native != IntPtr.Zero) Native.aiReleaseImport(native); }
    }

    public class AssimpContext
    {
        public unsafe Scene ImportFile(string file, PostProcessSteps steps)
        {
            IntPtr ptr = Native.aiImportFile(file, (uint)steps);
            if (ptr == IntPtr.Zero)
                throw new AssimpException("Error importing file: " + Marshal.PtrToStringAnsi(Native.aiGetErrorString()));

            Scene scene = new Scene { native = ptr };
            Native.AiScene* s = (Native.AiScene*)ptr;
            for (int m = 0; m < s->NumMeshes; m++)
            {
                Native.AiMesh* am = s->Meshes[m];
                Mesh mesh = new Mesh();
                int n = (int)am->NumVertices;
                Read(am->Vertices, n, mesh.Vertices);
                Read(am->Normals, n, mesh.Normals);
                Read(am->Tangents, n, mesh.Tangents);
                for (int c = 0; c < Native.MaxTexCoords; c++)
                    Read((Vector3D*)am->TextureCoords[c], n, mesh.TextureCoordinateChannels[c]);
                List<int> indices = new List<int>();
                for (int f = 0; f < am->NumFaces; f++)
                    for (int i = 0; i < am->Faces[f].NumIndices; i++)
                        indices.Add((int)am->Faces[f].Indices[i]);
                mesh.indices = indices.ToArray();
                scene.Meshes.Add(mesh);
            }
            return scene;
        }

        public string[] GetSupportedImportFormats()
        {
            Native.AiString list = new Native.AiString();
            Native.aiGetExtensionList(ref list);
            string text = System.Text.Encoding.UTF8.GetString(list.Data, 0, (int)list.Length);
            return text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Trim().TrimStart('*')).ToArray();
        }

        public unsafe ExportFormatDescription[] GetSupportedExportFormats()
        {
            int count = (int)Native.aiGetExportFormatCount();
            ExportFormatDescription[] formats = new ExportFormatDescription[count];
            for (int i = 0; i < count; i++)
            {
                Native.AiExportFormatDesc* d = Native.aiGetExportFormatDescription((UIntPtr)i);
                formats[i] = new ExportFormatDescription
                {
                    FormatId = Marshal.PtrToStringAnsi(d->Id),
                    Description = Marshal.PtrToStringAnsi(d->Description),
                    FileExtension = Marshal.PtrToStringAnsi(d->FileExtension),
                };
                Native.aiReleaseExportFormatDescription(d);
            }
            return formats;
        }

        public unsafe bool ExportFile(Scene scene, string fileName, string formatId)
        {
            // A Scene built with new rather than read by ImportFile holds no native scene, so this
            // stub returns false for it, whereas AssimpNet converts the managed scene to a native
            // one and exports it.
            if (scene == null || scene.native == IntPtr.Zero) return false;
            Native.AiScene* s = (Native.AiScene*)scene.native;
            // Only positions, normals and tangents are copied back, and only up to the mesh and
            // vertex counts the native scene already has. Added meshes or vertices, and changed
            // indices or texture coordinates, never reach the file, unlike AssimpNet, which
            // marshals the whole managed scene.
            for (int m = 0; m < s->NumMeshes && m < scene.Meshes.Count; m++)
            {
                Native.AiMesh* am = s->Meshes[m];
                Mesh mesh = scene.Meshes[m];
                Write(mesh.Vertices, am->Vertices, am->NumVertices);
                Write(mesh.Normals, am->Normals, am->NumVertices);
                Write(mesh.Tangents, am->Tangents, am->NumVertices);
            }
            return Native.aiExportScene(scene.native, formatId, Path.GetFullPath(fileName), 0) == 0;
        }

        static unsafe void Read(Vector3D* src, int count, List<Vector3D> into)
        {
            if (src == null) return;
            for (int i = 0; i < count; i++) into.Add(src[i]);
        }

        static unsafe void Write(List<Vector3D> from, Vector3D* dst, uint count)
        {
            if (dst == null) return;
            for (int i = 0; i < count && i < from.Count; i++) dst[i] = from[i];
        }
    }

    /// <summary>The parts of assimp's C API (cimport.h, cexport.h, scene.h, mesh.h) used above.</summary>
    static unsafe class Native
    {
        const string Lib = "libassimp.so.5";
        public const int MaxTexCoords = 8;

        [StructLayout(LayoutKind.Sequential)]
        public struct AiScene
        {
            public uint Flags;
            public IntPtr RootNode;
            public uint NumMeshes;
            public AiMesh** Meshes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiFace
        {
            public uint NumIndices;
            public uint* Indices;
        }

        /// <summary>The pointer arrays are held as 64-bit integers, as fixed buffers can't hold pointers.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AiMesh
        {
            public uint PrimitiveTypes, NumVertices, NumFaces;
            public Vector3D* Vertices, Normals, Tangents, Bitangents;
            public fixed long Colors[8];
            public fixed long TextureCoords[MaxTexCoords];
            public fixed uint NumUVComponents[MaxTexCoords];
            public AiFace* Faces;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiString
        {
            public uint Length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] Data;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AiExportFormatDesc
        {
            public IntPtr Id, Description, FileExtension;
        }

        [DllImport(Lib)] public static extern IntPtr aiImportFile(string file, uint flags);
        [DllImport(Lib)] public static extern void aiReleaseImport(IntPtr scene);
        [DllImport(Lib)] public static extern IntPtr aiGetErrorString();
        [DllImport(Lib)] public static extern void aiGetExtensionList(ref AiString list);
        [DllImport(Lib)] public static extern UIntPtr aiGetExportFormatCount();
        [DllImport(Lib)] public static extern AiExportFormatDesc* aiGetExportFormatDescription(UIntPtr index);
        [DllImport(Lib)] public static extern void aiReleaseExportFormatDescription(AiExportFormatDesc* desc);
        [DllImport(Lib)] public static extern int aiExportScene(IntPtr scene, string formatId, string fileName, uint preprocessing);
    }
}
