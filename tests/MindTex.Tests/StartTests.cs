/*
 * Checks through the shared window fixture that startup leaves a sized work panel, a vertex count
 * other than 8 for each named model, and exactly five nonzero shader programs.
 */
using System.Collections.Generic;
using System.Reflection;
using MindTexPro;
using Xunit;

namespace MindTex.Tests
{
    [Collection("window")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) { this.app = app; }

        [Fact]
        public void WindowLoadsWithWorkPanelModelsAndShaders()
        {
            Assert.NotNull(app.Window.workPanelGUI);
            Assert.True(app.Ui(() => app.Window.workPanelGUI.bounds.Width) > 0);
            foreach (string model in new[] { "Sphere", "Cylinder", "Plane", "Smooth Cylinder", "Box", "Smooth Box", "Terrain Patch A", "Terrain Patch B", "Teapot" })
                Assert.NotEqual(8, app.Ui(() => GLGeometryManager.GetNumVerts(model)));
            // Reads the private static field by reflection, so renaming or retyping it breaks this
            // test.
            var programs = (Dictionary<string, int>)typeof(GLMaterialManager).GetField("shaderPrograms", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Sorting the keys makes the comparison ignore dictionary order, but any extra or
            // missing program still fails.
            Assert.Equal(new[] { "Default3D", "Flat", "MapBlend", "MapPostBlend", "Skybox" }, new SortedSet<string>(programs.Keys));
            Assert.All(programs.Values, handle => Assert.NotEqual(0, handle));
        }
    }
}
