using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using System.IO;
using Assimp;

namespace MindTexPro
{
    /// <summary>
    /// Owns every uploaded mesh buffer by name. All GL calls here need the GL context current on
    /// the calling thread.
    /// </summary>
    static class GLGeometryManager
    {
        /// <summary>
        /// Keyed by the caller's name, not the file name. There is one entry per name, and a reload
        /// replaces it.
        /// </summary>
        private static Dictionary<String, GLModelData> models = new Dictionary<string, GLModelData>();
        public static AssimpContext aiContext = new AssimpContext();

        private static GLVbo vboQuad = new GLVbo();
        /// <summary>
        /// Each vertex holds position, normal, tangent and UV, in the order DrawVBO's offsets read
        /// them. The quad lies on z = +0.5, facing +Z, with its tangent along +X.
        /// </summary>
        private static GLVertexData[] QuadVertices = {
            new GLVertexData(-0.5f, -0.5f,  0.5f,   0f, 0f, 1f,     1f, 0f, 0f,     0f, 0f),
	        new GLVertexData( 0.5f, -0.5f,  0.5f,   0f, 0f, 1f,     1f, 0f, 0f,     1f, 0f),
		    new GLVertexData( 0.5f,  0.5f,  0.5f,   0f, 0f, 1f,     1f, 0f, 0f,     1f, 1f),
    	    new GLVertexData(-0.5f,  0.5f,  0.5f,   0f, 0f, 1f,     1f, 0f, 0f,     0f, 1f)
        };
        /// <summary>
        /// Two triangles sharing the diagonal from vertex 0 to vertex 2.
        /// </summary>
        private static readonly int[] QuadElements =
        {
            //Ebos wind clockwise (Not important)
            2, 1, 0,
            0, 3, 2
        };
        /// <summary>
        /// Must match the location bound to "AttributeTangent" in GLMaterialManager before linking.
        /// DrawVBO feeds tangents to this slot.
        /// </summary>
        public const int AttribTangent = 5;


        /// <summary>
        /// Must run once with a context current, before DrawQuad, DrawCube or the fallback path in
        /// DrawModel.
        /// </summary>
        public static void Initialize()
        {
            vboQuad = LoadVBO("MTQuad", QuadVertices, QuadElements);
        }

        /// <summary>Draws a single face quad. glContext must be current.</summary>
        public static void DrawQuad()
        {
             DrawVBO(ref vboQuad);
        }

        /// <summary>
        /// Fallback mesh: six copies of the quad at z = 0.5, turned onto each side of a unit cube
        /// centred on the origin. Push/PopMatrix keep these rotations out of the caller's
        /// transform.
        /// </summary>
        public static void DrawCube()
        {
            GL.PushMatrix();

            // Scaling all three axes by -1 moves the quad to z = -0.5 and reverses its winding,
            // since the determinant is -1.
            GL.Scale(-1, -1, -1);
            DrawQuad(); // The old default mesh (x6 faces)

            GL.Rotate(90, 0, 1, 0);
            DrawQuad(); // The old default mesh (x6 faces)

            GL.Rotate(90, 0, 1, 0);
            DrawQuad(); // The old default mesh (x6 faces)

            GL.Rotate(90, 0, 1, 0);
            DrawQuad(); // The old default mesh (x6 faces)

            // This X turn applies on top of three Y turns, so it and the 180 degree turn below
            // give the two remaining faces.
            GL.Rotate(90, 1, 0, 0);
            DrawQuad(); // The old default mesh (x6 faces)

            GL.Rotate(180, 1, 0, 0);
            DrawQuad(); // The old default mesh (x6 faces)

            GL.PopMatrix();
        }


        /// <summary>
        /// Frees both GPU buffers before dropping the entry. An unknown name does nothing.
        /// </summary>
        public static void CleanUpModel(String name)
        {
            if (models.ContainsKey(name))
            {
                GL.DeleteBuffers(1, ref models[name].vertexBuffer.VboID);
                GL.DeleteBuffers(1, ref models[name].vertexBuffer.EboID);
                models.Remove(name);
            }
        }

        public static bool LoadFile(String nameStr, String filepath, bool flipUVs = false, bool invertFaces = false, bool swapYZ = false, bool autoScale = true)
        {
            // E.g. "C:\models\rock.fbx" gives "rock.fbx" and ".fbx". A name with no dot yields the
            // whole name as the extension, which never matches. An empty path, or one of only
            // slashes, leaves the array empty and throws.
            String[] filePathSplit = filepath.Split(new String[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            String fileName = filePathSplit[filePathSplit.Length - 1];
            String[] fileNameSplit = fileName.Split('.');
            String fileExtension = "." + fileNameSplit[fileNameSplit.Length - 1];

            bool supportedFormat = false;
            // Import format strings are compared with their leading dot, case-insensitively.
            foreach (String format in aiContext.GetSupportedImportFormats())
            {
                if (format.ToLower() == fileExtension.ToLower())
                {
                    supportedFormat = true;
                    break;
                }
            }

            if (!supportedFormat) // Return if file type is unsupported
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unsupported model format!",
                    "Model Import Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }


            // The old model is dropped before loading, so a failed load leaves this name without a
            // model and DrawModel draws the cube.
            CleanUpModel(nameStr);
            GLModelData newModel = new GLModelData();
            if (newModel.Load(ref aiContext, filepath, flipUVs, invertFaces, swapYZ, autoScale))
            {
                // The file name is used only to label upload errors.
                newModel.vertexBuffer = LoadVBO(fileName, newModel.vertices, newModel.indices);

                models[nameStr] = newModel;
                return true;
            }

            return false;
        }

        public static bool SaveToFile(String meshName, String filepath)
        {
            if (!models.ContainsKey(meshName)) { return false; }

            String[] filePathSplit = filepath.Split(new String[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
            String fileName = filePathSplit[filePathSplit.Length - 1];
            String[] fileNameSplit = fileName.Split('.');
            String fileExtension = "." + fileNameSplit[fileNameSplit.Length - 1];

            bool supportedFormat = false;
            ExportFormatDescription[] supportedFormats = aiContext.GetSupportedExportFormats();
            String assimpFormatId = "";

            for (int i = 0; i < supportedFormats.Length; i++)
            {
                // Export FileExtension has no dot, hence the prefix. The first matching format
                // wins.
                if ("." + supportedFormats[i].FileExtension.ToLower() == fileExtension.ToLower())
                {
                    supportedFormat = true;
                    assimpFormatId = supportedFormats[i].FormatId;
                    break;
                }
            }

            if (!supportedFormat) // Return if file type is unsupported
            {
                System.Windows.Forms.MessageBox.Show(
                    "Unsupported model format: " + fileExtension,
                    "Model Export Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }

            // Writes the Assimp scene kept by the model, not the GPU buffers.
            bool success = aiContext.ExportFile(models[meshName].scene, filepath, assimpFormatId);

            // Delete unused obj material files (unwanted by default) - Note: Specific for models loaded from different directories
            if (fileExtension.ToLower() == ".obj" && File.Exists(filepath + ".mtl"))
            {
                // Only a file named exactly like the export path plus ".mtl" is removed, e.g.
                // "rock.obj.mtl". This runs whether or not the export succeeded.
                File.Delete(filepath + ".mtl");
            }

            return success;
        }

        /// <summary>
        /// Counts for an unloaded name describe the fallback cube that DrawModel draws.
        /// </summary>
        public static int GetNumVerts(String meshName)
        {
            if (models.ContainsKey(meshName)) { return models[meshName].vertices.Length; }

            return 8; // Default calibration mesh has 8 verts
        }
        public static int GetNumTriangles(String meshName)
        {
            // Integer division, e.g. 36 indices give 12 triangles.
            if (models.ContainsKey(meshName)) { return ((models[meshName].indices.Length) / 3); }

            return 12; // Default calibration mesh has 12 triangles
        }

        /// <summary> glContext must be current. Displays the given model's triangle data. </summary>
        public static void DrawModel(String name)
        {
            if (models.ContainsKey(name))
            {
                DrawVBO(ref models[name].vertexBuffer);
            }
            else
            {
                DrawCube();
            }
        }

        // glContext must be current
        private static GLVbo LoadVBO<TVertex>(String name, TVertex[] vertices, int[] elements)
            where TVertex : struct
        {
            // Both IDs are written into this copy and returned. The caller stores it and later
            // frees them through CleanUpModel.
            GLVbo handle = new GLVbo();

            // To create a VBO:
            // 1) Generate the buffer handles for the vertex and element buffers.
            GL.GenBuffers(1, out handle.VboID);

            // 2) Bind the vertex and element buffer handles and upload your vertex data:
            GL.BindBuffer(BufferTarget.ArrayBuffer, handle.VboID);
            GL.BufferData(BufferTarget.ArrayBuffer,
                (IntPtr)(vertices.Length * BlittableValueType.StrideOf(vertices)),
                vertices, BufferUsageHint.StaticDraw);

            int vertSize;
            // Reads back the allocated size. A mismatch means the full upload was not taken, and
            // the name goes into the exception.
            GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out vertSize);
            if (vertices.Length * BlittableValueType.StrideOf(vertices) != vertSize)
                throw new ApplicationException(name + " - Vertex data not uploaded correctly");

            // Do the same for Element (Index) Buffer.
            GL.GenBuffers(1, out handle.EboID);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, handle.EboID);
            // Indices are 32-bit ints, so the quad's 6 indices take 24 bytes. DrawVBO draws them
            // as UnsignedInt.
            GL.BufferData(BufferTarget.ElementArrayBuffer,
                (IntPtr)(elements.Length * sizeof(int)),
                elements, BufferUsageHint.StaticDraw);

            GL.GetBufferParameter(BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, out vertSize);
            if (elements.Length * sizeof(int) != vertSize)
                throw new ApplicationException(name + " - Element data not uploaded correctly");

            // Counts indices, not triangles, because DrawElements takes the index count.
            handle.NumElements = elements.Length;

            return handle;
        }


        // glContext must be current
        private static void DrawVBO(ref GLVbo handle)
        {
            // These client states and the tangent attribute stay enabled after return.
            GL.EnableClientState(EnableCap.TextureCoordArray);
            GL.EnableClientState(EnableCap.VertexArray);
            GL.EnableClientState(EnableCap.NormalArray);

            // 3) Bind the VBOs again and enable pointers using OpenGL.
            GL.BindBuffer(BufferTarget.ArrayBuffer, handle.VboID);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, handle.EboID);

            // The stride is taken from GLVertexData, so every buffer drawn here must use that
            // vertex layout.
            int stride = BlittableValueType.StrideOf(QuadVertices);
            // Byte offsets are position 0, normal 12, tangent 24 and UV 36.
            GL.VertexPointer(3, VertexPointerType.Float, stride, new IntPtr(0 * sizeof(float))); // We are specifying the Vertex, Normal, TexCoord and Tangent *component* count here - NOT the actual data type
            GL.NormalPointer(NormalPointerType.Float, stride, new IntPtr(3 * sizeof(float)));
            GL.VertexAttribPointer(AttribTangent, 3, VertexAttribPointerType.Float, false, stride, new IntPtr(6 * sizeof(float)));
            GL.EnableVertexAttribArray(AttribTangent);
            GL.TexCoordPointer(2, TexCoordPointerType.Float, stride, new IntPtr(9 * sizeof(float)));

            // With each draw call, bind the buffer handles to CLIENT STATE. Then call GL.DrawArrays/DrawElements.
            // NOTE: We are ONLY passing the elements (Not Indices) count of the buffer below - NOT the actual data type
            GL.DrawElements(BeginMode.Triangles, handle.NumElements, DrawElementsType.UnsignedInt, IntPtr.Zero);
        }
    }

}
