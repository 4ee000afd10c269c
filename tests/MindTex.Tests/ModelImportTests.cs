/*
 * Loads small OBJ and PLY models into GLModelData through an Assimp context and checks two of the
 * load flags. One swaps Y and Z in both the vertices and the scene that Assimp exports again, and
 * the other centres and scales the model.
 */
using System.IO;
using System.Linq;
using Assimp;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    public class ModelImportTests
    {
        /// <summary>
        /// A 2 by 4 quad lying flat in the XZ plane, with one normal and a single four-sided face.
        /// </summary>
        const string Quad = "v 0 0 0\nv 2 0 0\nv 2 0 4\nv 0 0 4\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nvn 0 1 0\nf 1/1/1 2/2/1 3/3/1 4/4/1\n";

        static string Write(string name, string text)
        {
            string path = JobTests.Temp(name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LoadTriangulatesAndSwapYZReachesTheExportedScene()
        {
            AssimpContext ctx = new AssimpContext();
            GLModelData model = new GLModelData();
            // With the third flag set, the quad's z of 4 moves into Y and every Z becomes 0, and
            // the quad is split into two triangles.
            Assert.True(model.Load(ref ctx, Write(".obj", Quad), false, false, true, false));
            Assert.Equal(2, model.NumFaces);
            Assert.All(model.vertices, v => Assert.Equal(0f, v.position.Z));
            Assert.Contains(model.vertices, v => v.position.Y == 4f);

            string outPath = JobTests.Temp(".obj");
            Assert.True(ctx.ExportFile(model.scene, outPath, "obj"));
            string[] written = File.ReadAllLines(outPath).Where(l => l.StartsWith("v ")).ToArray();
            Assert.Equal(4, written.Length);
            // A vertex line's tokens are v, x, y and z, so skipping two reads y. That is 4 for two
            // corners once the swap has reached the scene.
            Assert.Contains(written, l => l.Split(' ').Where(p => p != "").Skip(2).First() == "4");
        }

        [Fact]
        public void LoadReadsPlyAndAutoScaleCentresItWithinTheUnitRadius()
        {
            AssimpContext ctx = new AssimpContext();
            GLModelData model = new GLModelData();
            string ply = "ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\nelement face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n4 0 0\n0 2 0\n3 0 1 2\n";
            // With the last flag set, the triangle's x range of 0 to 4 is centred, so the smallest
            // and largest X cancel.
            Assert.True(model.Load(ref ctx, Write(".ply", ply), false, false, false, true));
            Assert.Equal(3, model.NumVertices);
            float farthest = model.vertices.Max(v => v.position.Length);
            Assert.InRange(farthest, 0.7070f, 0.7072f);
            Assert.InRange(model.vertices.Min(v => v.position.X) + model.vertices.Max(v => v.position.X), -1e-4f, 1e-4f);
        }
    }
}
