/*
 * Imports a model file through Assimp and keeps only the mesh with the most vertices. It copies
 * that mesh's positions, normals, first complete texture-coordinate channel and tangents into a
 * flat vertex array and an index array. Load can then recenter and rescale the vertices, and it
 * can swap the Y and Z axes in both the copied data and the Assimp mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using OpenTK;
using Assimp;


namespace MindTexPro
{
	public class GLModelData
	{
		public Scene scene = null; //assimp scene
		public GLVertexData[] vertices = null;
		public int[] indices = null;
		public GLVbo vertexBuffer;

		public int NumVertices { get { if (vertices == null) { return 0; } else { return vertices.GetLength(0); } } }
		/// <summary>
		/// Assumes triangles, which Load requests through the Triangulate step; 300 indices give
		/// 100 faces.
		/// </summary>
		public int NumFaces { get { if (indices == null) { return 0; } else { return indices.GetLength(0) / 3; } } } //number of triangles = third of indices

		/// <summary>
		/// Moves the bounding-box center to the origin and scales uniformly so that the vertex
		/// farthest from that center lies at boundingRadius.
		/// </summary>
		private void ScaleTo(float boundingRadius)
		{
			//calculate bounding box
			Vector3 boundingMinimum = new Vector3(0);
			Vector3 boundingMaximum = new Vector3(0);
			for (int i = 0; i < NumVertices; ++i)
			{
				if (i == 0)
				{
					// The first vertex seeds both corners, so an empty model leaves them at zero.
					boundingMinimum = boundingMaximum = vertices[i].position;
				}
				else
				{
					// The else-if is enough because the minimum never exceeds the maximum, so a
					// coordinate below the minimum cannot also be above the maximum.
					if (vertices[i].position.X < boundingMinimum.X) { boundingMinimum.X = vertices[i].position.X; }
					else if (vertices[i].position.X > boundingMaximum.X) { boundingMaximum.X = vertices[i].position.X; }

					if (vertices[i].position.Y < boundingMinimum.Y) { boundingMinimum.Y = vertices[i].position.Y; }
					else if (vertices[i].position.Y > boundingMaximum.Y) { boundingMaximum.Y = vertices[i].position.Y; }

					if (vertices[i].position.Z < boundingMinimum.Z) { boundingMinimum.Z = vertices[i].position.Z; }
					else if (vertices[i].position.Z > boundingMaximum.Z) { boundingMaximum.Z = vertices[i].position.Z; }
				}
			}

			//calculate center
			Vector3 center = boundingMinimum + (boundingMaximum - boundingMinimum) * 0.5f;

			//calculate max squared radius
			float maxRadiusSqr = 0.0f;
			// The radius is measured from the box center, not from the average vertex, and squared
			// lengths avoid a square root per vertex.
			for (int i = 0; i < NumVertices; ++i)
			{
                Vector3 radiusVec = vertices[i].position - center;
				float radSqr = radiusVec.LengthSquared;
				if (radSqr > maxRadiusSqr) { maxRadiusSqr = radSqr; }
			}

			//calculate max radius
			float maxRadius = (float)Math.Sqrt(maxRadiusSqr);
			if (maxRadius == 0) { maxRadius = 1.0f; } //don't let radius be zero, (so that we don't divide by zero)

			//calculate scale
			float scale = boundingRadius / maxRadius;

			//scale vertices
			for (int i = 0; i < NumVertices; ++i)
			{
                // Example: with a boundingRadius of 0.7071 and a farthest distance of 2, scale is
                // 0.35355, and that vertex ends 0.7071 from the origin.
                vertices[i].position = (vertices[i].position - center) * scale;
			}
		}

		public bool Load(ref AssimpContext aiContext, string filepath, bool flipUVs, bool invertFaces, bool swapYZ, bool autoScale)
		{
			// Base import steps; FlipUVs and FlipWindingOrder are added from the arguments below.
			PostProcessSteps postProcessSteps = PostProcessSteps.CalculateTangentSpace | PostProcessSteps.JoinIdenticalVertices | PostProcessSteps.Triangulate | PostProcessSteps.GenerateSmoothNormals | PostProcessSteps.SplitLargeMeshes | PostProcessSteps.ImproveCacheLocality | PostProcessSteps.FixInFacingNormals | PostProcessSteps.GenerateUVCoords | PostProcessSteps.OptimizeMeshes | PostProcessSteps.OptimizeGraph;
			if (flipUVs) { postProcessSteps |= PostProcessSteps.FlipUVs; } //flip uv's
			// Swapping two axes mirrors the model, which reverses triangle winding, so invertFaces
			// is toggled; when both options are set, no winding flip is requested.
			if (swapYZ) { invertFaces = !invertFaces; }
			if (invertFaces) { postProcessSteps |= PostProcessSteps.FlipWindingOrder; } //invert faces

			// Cleared first so that a failed import leaves scene null rather than holding the
			// previous model.
			scene = null;

			// Only AssimpException is caught; it is shown in a warning box and turned into a false
			// result, while other exceptions propagate.
			try { scene = aiContext.ImportFile(filepath, postProcessSteps); }
			catch (AssimpException ex) { MessageBox.Show(ex.Message, "Model Import Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }
			if (scene == null) { return false; }
			if (scene.Meshes.Count == 0) { return false; }

			//load model from assimp scene
			List<GLVertexData> tmpVertices = new List<GLVertexData>();
			List<int> tmpIndices = new List<int>();
			// Starts from the first mesh and switches only to a mesh with a strictly larger vertex
			// count; all other meshes are ignored.
			Mesh mesh = scene.Meshes[0];
			for (int i = 0; i < scene.Meshes.Count; i++)
			{
				if (scene.Meshes[i] == null) { continue; }
				if (scene.Meshes[i].Vertices.Count > mesh.Vertices.Count) { mesh = scene.Meshes[i]; } //get mesh with most vertices
			}

			//now, find the most appropriate texture coordinate channel to use
			int bestUVchannel = -1;
			// Takes the first channel whose coordinate count equals the vertex count, or -1 when
			// none does, in which case every texcoord is zero.
			for (int i = 0; i < mesh.TextureCoordinateChannels.GetLength(0); i++)
			{
				if (mesh.TextureCoordinateChannels[i].Count == mesh.Vertices.Count) //texture coordinates channels need as many entries as vertices
				{
					bestUVchannel = i;
					break;
				}
			}

			//attempt to import mesh
			for (int k = 0; k < mesh.Vertices.Count; ++k)
			{
				GLVertexData vertex = new GLVertexData();
				vertex.position = new Vector3(mesh.Vertices[k].X, mesh.Vertices[k].Y, mesh.Vertices[k].Z);

				// A missing normal or tangent falls back to a zero vector for that vertex.
				if (k < mesh.Normals.Count) { vertex.normal = new Vector3(mesh.Normals[k].X, mesh.Normals[k].Y, mesh.Normals[k].Z); } else { vertex.normal = new Vector3(0); } //normal
                if (bestUVchannel != -1) { vertex.texcoord = new Vector2(mesh.TextureCoordinateChannels[bestUVchannel][k].X, mesh.TextureCoordinateChannels[bestUVchannel][k].Y); } else { vertex.texcoord = new Vector2(0); }  //texture coordinate
				if (k < mesh.Tangents.Count) { vertex.tangent = new Vector3(mesh.Tangents[k].X, mesh.Tangents[k].Y, mesh.Tangents[k].Z); } else { vertex.tangent = new Vector3(0); } //tangent

				tmpVertices.Add(vertex);
			}

			//import vertex indices
			tmpIndices.AddRange(mesh.GetIndices());

			// The indices come straight from the chosen mesh, so they address this vertex array in
			// the same order.
			vertices = tmpVertices.ToArray();
			indices = tmpIndices.ToArray();


			//do post-processing
			if (autoScale) { ScaleTo(0.7071f); } //scale to tex coord scale
			if (swapYZ) //is a gl workaround
			{
				// Runs after scaling; the swap is also written back to the Assimp mesh, with
				// bounds checks on its lists, so that scene matches vertices.
				for (int i = 0; i < vertices.Length; i++)
				{
					vertices[i].position = new Vector3(vertices[i].position.X, vertices[i].position.Z, vertices[i].position.Y);
					vertices[i].normal = new Vector3(vertices[i].normal.X, vertices[i].normal.Z, vertices[i].normal.Y);
					vertices[i].tangent = new Vector3(vertices[i].tangent.X, vertices[i].tangent.Z, vertices[i].tangent.Y);
					if (i < mesh.Vertices.Count) { mesh.Vertices[i] = new Vector3D(mesh.Vertices[i].X, mesh.Vertices[i].Z, mesh.Vertices[i].Y); }
					if (i < mesh.Normals.Count) { mesh.Normals[i] = new Vector3D(mesh.Normals[i].X, mesh.Normals[i].Z, mesh.Normals[i].Y); }
					if (i < mesh.Tangents.Count) { mesh.Tangents[i] = new Vector3D(mesh.Tangents[i].X, mesh.Tangents[i].Z, mesh.Tangents[i].Y); }
				}
			}

			return true;
		}
	}
}
