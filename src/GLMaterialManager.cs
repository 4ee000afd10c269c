/*
 * Compiles the application's GLSL shaders, links them into named programs, then switches between
 * those programs and feeds each its uniforms before drawing. Initialize builds one shared vertex
 * shader and pairs it with each fragment shader, storing the linked program handles by name in
 * shaderPrograms; each Set*Material method looks a program up, makes it current and uploads
 * values. CreateMapExportMaterial builds a further program at run time from generated source,
 * reusing the same vertex shader, so that shader stays alive until CleanUp. Every call issues
 * OpenGL commands, so a GL context must be current and Initialize must run before any Set method.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;

namespace MindTexPro
{
    public static class GLMaterialManager
    {
        // Shaders
        const String vertexShader_generic_filePath = "Data/Shaders/Generic_VS.glsl";
        const String fragmentShader_flatShading_filePath = "Data/Shaders/Flat_FS.glsl";
        const String fragmentShader_3dViewDefault_filePath = "Data/Shaders/Default3d_FS.glsl";
        const String fragmentShader_skybox_filePath = "Data/Shaders/Skybox_FS.glsl";
        const String fragmentShader_mapBlend_filePath = "Data/Shaders/MapBlend_FS.glsl";
        const String fragmentShader_mapPostBlend_filePath = "Data/Shaders/MapPostBlend_FS.glsl";

        /// <summary>
        /// Maps a program name to its linked GL program handle; a name whose program failed to link
        /// is still stored, with handle 0.
        /// </summary>
        static Dictionary<String, int> shaderPrograms = new Dictionary<String, int>();
        /// <summary>
        /// Kept after Initialize, unlike the fragment shaders, because CreateMapExportMaterial
        /// attaches it to each program it builds; CleanUp deletes it.
        /// </summary>
        static int vertexShaderObject = 0;

        /// <summary>
        /// Reads the whole file as shader source, compiles it and returns the handle whether or not
        /// compilation succeeded, so a bad shader only surfaces in the trace output and at link
        /// time.
        /// </summary>
        private static int CreateShaderFromFile(String filepath, ShaderType shaderType)
        {
            int shaderHandle = 0;
            String lastCompileError;

            using (StreamReader sr = new StreamReader(filepath))
            {
                shaderHandle = GL.CreateShader(shaderType);
                GL.ShaderSource(shaderHandle, sr.ReadToEnd());
                GL.CompileShader(shaderHandle);
                sr.Close();
            }
            GL.GetShaderInfoLog(shaderHandle, out lastCompileError);

            // A non-empty info log counts as an error unless it mentions "hardware", so a log
            // holding only that kind of message is reported as success.
            if (lastCompileError.Length > 0 && !lastCompileError.Contains("hardware"))
            {
                Trace.WriteLine("\"" + filepath + "\" - shader compilation failed!" + "\nLog:\n" + lastCompileError);
            }
            else
            {
                Trace.WriteLine("\"" + filepath + "\" - shader compiled successfully.");
            }

            return shaderHandle;
        }

        /// <summary>
        /// Same compile-and-log steps as CreateShaderFromFile, for source held in memory; both
        /// branches return the handle, so a failed compile is only visible in the trace output.
        /// </summary>
        private static int CreateShaderFromString(String shaderSource, ShaderType shaderType)
        {
            int shaderHandle = GL.CreateShader(shaderType);
            GL.ShaderSource(shaderHandle, shaderSource);
            GL.CompileShader(shaderHandle);

            String lastCompileError;
            GL.GetShaderInfoLog(shaderHandle, out lastCompileError);

            if (lastCompileError.Length > 0 && !lastCompileError.Contains("hardware"))
            {
                Trace.WriteLine("<Shader from string> - shader compilation failed!" + "\nLog:\n" + lastCompileError);
                return shaderHandle;
            }

            Trace.WriteLine("<Shader from string> - shader compiled successfully.");

            return shaderHandle;
        }
        /// <summary>
        /// Stores the result under programName, overwriting any earlier entry with that name; the
        /// stored value is 0 when linking fails.
        /// </summary>
        private static void CreateAndLinkShaderProgram(String programName, int vertexShaderObject, int fragmentShaderObject)
        {
            shaderPrograms[programName] = CreateAndLinkShaderProgram(vertexShaderObject, fragmentShaderObject);
        }
        /// <summary>
        /// Attaches both shaders, links, and returns the program handle on success, or 0 after
        /// deleting the program on failure. A non-zero result belongs to the caller.
        /// </summary>
        private static int CreateAndLinkShaderProgram(int vertexShaderObject, int fragmentShaderObject)
        {
            bool programSuccess = true;
            int program = GL.CreateProgram();
            GL.AttachShader(program, vertexShaderObject);
            GL.AttachShader(program, fragmentShaderObject);
            // BindAttribLocation only takes effect at the next link, so it must come before
            // LinkProgram; it ties the shader input AttributeTangent to the index
            // GLGeometryManager.DrawVBO feeds tangents into.
            GL.BindAttribLocation(program, GLGeometryManager.AttribTangent, "AttributeTangent");

            GL.LinkProgram(program);

            // A one-element array reused as the out target for both program queries below.
            int[] linkStatus = new int[1] { 0 };

            GL.GetProgram(program, ProgramParameter.LinkStatus, out linkStatus[0]);
            Trace.WriteLine("Linking Program \"" + "<Unnamed program>" + "\" - " + ((linkStatus[0] == 1) ? "succeeded." : "FAILED!"));

            if (linkStatus[0] != 1)
            {
                programSuccess = false;

                String infoLog;
                GL.GetProgramInfoLog(program, out infoLog);
                Trace.WriteLine("Program Log:" + '\n' + infoLog);
            }

            // Reuses linkStatus to hold the active attribute count, only for the trace message.
            GL.GetProgram(program, ProgramParameter.ActiveAttributes, out linkStatus[0]);
            Trace.WriteLine("Program registered " + linkStatus[0] + " attributes. (should be 4: position, texcoord, normal, tangent)");

            // Debian's OpenTK checks every GL call and throws on the error this query raises for a
            // program that did not link.
            if (programSuccess)
                Trace.WriteLine("Tangent attribute bind location: " + GL.GetAttribLocation(program, "AttributeTangent"));

            // GetError also clears the GL error flag, so errors raised during this build are not
            // reported against later calls.
            Trace.WriteLine("End of Shader build. GL Error: " + GL.GetError());

            // Callers never receive a handle to an unlinked program; they get 0 instead, and
            // UseProgram(0) selects the fixed-function pipeline.
            if (!programSuccess)
                GL.DeleteProgram(program);
            return (programSuccess ? program : 0);
        }

        /// <summary>
        /// Shader sources come from embedded resources decoded as UTF-8, not from the file path
        /// constants above. All five programs share vertexShaderObject.
        /// </summary>
        public static void Initialize()
        {
            // Vertex Shader
            vertexShaderObject = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.Generic_VS), ShaderType.VertexShader);

            // Fragment Shaders
            int fragmentShader3D = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.Default3d_FS), ShaderType.FragmentShader);
            int fragmentShaderSkybox = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.Skybox_FS), ShaderType.FragmentShader);
            int fragmentShaderFlat = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.Flat_FS), ShaderType.FragmentShader);

            int fragmentShaderMapBlend = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.MapBlend_FS), ShaderType.FragmentShader);
            int fragmentShaderMapPostBlend = CreateShaderFromString(Encoding.UTF8.GetString(Properties.Resources.MapPostBlend_FS), ShaderType.FragmentShader);

            // Shader Programs
            CreateAndLinkShaderProgram("Default3D", vertexShaderObject, fragmentShader3D);
            CreateAndLinkShaderProgram("Skybox", vertexShaderObject, fragmentShaderSkybox);
            CreateAndLinkShaderProgram("Flat", vertexShaderObject, fragmentShaderFlat);

            CreateAndLinkShaderProgram("MapBlend", vertexShaderObject, fragmentShaderMapBlend);
            CreateAndLinkShaderProgram("MapPostBlend", vertexShaderObject, fragmentShaderMapPostBlend);

            // Important that we delete these here:
            GL.DeleteShader(fragmentShader3D);
            // Deleting an attached shader only flags it; the GL frees it once the programs using
            // it are deleted, so the programs linked above keep working and these handles need no
            // tracking.
            GL.DeleteShader(fragmentShaderSkybox);
            GL.DeleteShader(fragmentShaderFlat);
            GL.DeleteShader(fragmentShaderMapBlend);
            GL.DeleteShader(fragmentShaderMapPostBlend);
        }

        /// <summary>
        /// Deletes the shared vertex shader and every stored program; the dictionary is not
        /// cleared, so its handles must not be used after this.
        /// </summary>
        public static void CleanUp()
        {
            GL.DeleteShader(vertexShaderObject);
            foreach (KeyValuePair<String, int> kvPair in shaderPrograms)
            {
                GL.DeleteProgram(kvPair.Value);
            }
        }

        /// <summary>Set the 3D viewport shader program, and all related Uniform variables.</summary>
        public static void SetMaterial(String shaderName, ref Matrix4 viewMatrix, Vector3 EyePos,
            Vector3 LightAPosition, Vector3 LightBPosition, Vector3 LightADiffuse, Vector3 LightBDiffuse, Vector3 LightAmbient,
            float heightDisplacement, float specIntensity, float glossIntensity, BoolVal[] mapsEnabled, int drawMode = 0)
        {
            // An unknown name falls back to ClearMaterial, so the caller draws with the
            // fixed-function pipeline rather than getting an exception.
            if (!shaderPrograms.ContainsKey(shaderName))
            {
                ClearMaterial();
                return;
            }
            // Load program, get uniform variable locations.
            int shader = shaderPrograms[shaderName];
            // GetUniformLocation returns -1 for a name the program does not use, and a Uniform
            // call at location -1 is ignored, so a program lacking some of these uniforms still
            // works.
            GL.UseProgram(shader);

            // mapsEnabled is read at indices 0 to 7 in this fixed order, so it needs at least
            // eight entries; each flag is sent as 1 when enabled and 0 otherwise.
            GL.Uniform1(GL.GetUniformLocation(shader, "DiffuseEnabled"), (mapsEnabled[0].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "NormalEnabled"), (mapsEnabled[1].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "HeightEnabled"), (mapsEnabled[2].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "SpecularEnabled"), (mapsEnabled[3].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "GlossEnabled"), (mapsEnabled[4].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "SelfIllumEnabled"), (mapsEnabled[5].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "ReflectEnabled"), (mapsEnabled[6].value ? 1 : 0));
            GL.Uniform1(GL.GetUniformLocation(shader, "AmbOccEnabled"), (mapsEnabled[7].value ? 1 : 0));

            // Sampler uniforms take texture unit numbers, not texture handles: the four material
            // maps must be bound on units 0 to 3 and the environment map on unit 8 before drawing.
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_Diffuse"), 0);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_NormalAndHeight"), 1);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_SpecularAndGloss"), 2);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_SelfIllumReflectAmbOcc"), 3);

            GL.Uniform1(GL.GetUniformLocation(shader, "EnvironmentMap"), 8);

            GL.Uniform1(GL.GetUniformLocation(shader, "DrawMode"), drawMode);

            GL.Uniform1(GL.GetUniformLocation(shader, "HeightDisplacement"), heightDisplacement);
            GL.Uniform1(GL.GetUniformLocation(shader, "SpecularIntensity"), specIntensity);
            GL.Uniform1(GL.GetUniformLocation(shader, "GlossIntensity"), glossIntensity);

            GL.Uniform3(GL.GetUniformLocation(shader, "Camera_Position"), EyePos);
            // Uploaded with transpose set to true, so the GL reads the sixteen matrix values in
            // row order.
            GL.UniformMatrix4(GL.GetUniformLocation(shader, "Camera_InverseViewMat"), true, ref viewMatrix);

            GL.Uniform3(GL.GetUniformLocation(shader, "LightA_Position"), LightAPosition);
            GL.Uniform3(GL.GetUniformLocation(shader, "LightB_Position"), LightBPosition);
            GL.Uniform3(GL.GetUniformLocation(shader, "LightA_Color"), LightADiffuse);
            GL.Uniform3(GL.GetUniformLocation(shader, "LightB_Color"), LightBDiffuse);
            GL.Uniform3(GL.GetUniformLocation(shader, "Light_AmbientColor"), LightAmbient);
        }

        /// <summary>
        /// Looks "Flat" up with the indexer, so it throws KeyNotFoundException if Initialize has
        /// not run. Each channel is sent as its enum's integer value; the defaults pass R, G, B and
        /// A straight through.
        /// </summary>
        public static void SetFlatMaterial(TextureChannel r = TextureChannel.R, TextureChannel g = TextureChannel.G, TextureChannel b = TextureChannel.B, TextureChannel a = TextureChannel.A)
        {
            int shader = shaderPrograms["Flat"];
            GL.UseProgram(shader);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_Diffuse"), 0);
            GL.Uniform1(GL.GetUniformLocation(shader, "RChannel"), (int)r);
            GL.Uniform1(GL.GetUniformLocation(shader, "GChannel"), (int)g);
            GL.Uniform1(GL.GetUniformLocation(shader, "BChannel"), (int)b);
            GL.Uniform1(GL.GetUniformLocation(shader, "AChannel"), (int)a);
        }


        public static void SetMapBlendMaterial(int rInputChannel, int gInputChannel, int bInputChannel, int aInputChannel, Vector4 lerpVals, LayerBlendType blendType, float blendBias = 1.0f, int multiplyLerpByAlpha = 0)
        {
            int shader = shaderPrograms["MapBlend"];
            GL.UseProgram(shader);

            // PrevBuffer reads texture unit 0 and Texture0 reads unit 1, the reverse of the
            // post-blend program below, so textures must be bound per program.
            GL.Uniform1(GL.GetUniformLocation(shader, "PrevBuffer"), 0);
            GL.Uniform1(GL.GetUniformLocation(shader, "Texture0"), 1);

            // One lerp value per output channel: X goes to R, Y to G, Z to B and W to A.
            GL.Uniform1(GL.GetUniformLocation(shader, "LerpValR"), lerpVals.X);
            GL.Uniform1(GL.GetUniformLocation(shader, "LerpValG"), lerpVals.Y);
            GL.Uniform1(GL.GetUniformLocation(shader, "LerpValB"), lerpVals.Z);
            GL.Uniform1(GL.GetUniformLocation(shader, "LerpValA"), lerpVals.W);

            // The blend type is sent as its enum's integer value; multiplyLerpByAlpha is already
            // an int flag.
            GL.Uniform1(GL.GetUniformLocation(shader, "BlendType"), (int)blendType);
            GL.Uniform1(GL.GetUniformLocation(shader, "MultiplyLerpByAlpha"), multiplyLerpByAlpha);
            GL.Uniform1(GL.GetUniformLocation(shader, "BlendBias"), blendBias);

            GL.Uniform1(GL.GetUniformLocation(shader, "RInputChannel"), rInputChannel);
            GL.Uniform1(GL.GetUniformLocation(shader, "GInputChannel"), gInputChannel);
            GL.Uniform1(GL.GetUniformLocation(shader, "BInputChannel"), bInputChannel);
            GL.Uniform1(GL.GetUniformLocation(shader, "AInputChannel"), aInputChannel);

        }

        /// <summary>
        /// Uses "MapPostBlend", with Texture0 on unit 0 and BaseTex on unit 1. Vector4 parameters
        /// go whole through Uniform4, scalars through Uniform1, and isNormalMap becomes 1 or 0.
        /// </summary>
        public static void SetMapPostBlendMaterial(float texHeight, Vector4 brightnessAdjust, Vector4 contrastAdjust, float hueAdjust, float saturationAdjust, Vector4 colorInversion, float shapeInversion, float flattenLighting, Vector4 wearThreshold, Vector4 saturationHighlight, float autoTile, bool isNormalMap)
        {
            int shader = shaderPrograms["MapPostBlend"];
            GL.UseProgram(shader);

            GL.Uniform1(GL.GetUniformLocation(shader, "Texture0"), 0);
            GL.Uniform1(GL.GetUniformLocation(shader, "BaseTex"), 1);

            GL.Uniform4(GL.GetUniformLocation(shader, "BrightnessAdjust"), brightnessAdjust);
            GL.Uniform4(GL.GetUniformLocation(shader, "ContrastAdjust"), contrastAdjust);
            GL.Uniform1(GL.GetUniformLocation(shader, "HueAdjust"), hueAdjust);
            GL.Uniform1(GL.GetUniformLocation(shader, "SaturationAdjust"), saturationAdjust);
            GL.Uniform1(GL.GetUniformLocation(shader, "ShapeInversion"), shapeInversion);
            GL.Uniform1(GL.GetUniformLocation(shader, "FlattenLighting"), flattenLighting);


            GL.Uniform4(GL.GetUniformLocation(shader, "ColorInversion"), colorInversion);
            GL.Uniform4(GL.GetUniformLocation(shader, "WearThreshold"), wearThreshold);
            GL.Uniform1(GL.GetUniformLocation(shader, "TexHeight"), texHeight);
            GL.Uniform4(GL.GetUniformLocation(shader, "SaturationHighlight"), saturationHighlight);
            GL.Uniform1(GL.GetUniformLocation(shader, "AutoTile"), autoTile);


            GL.Uniform1(GL.GetUniformLocation(shader, "IsNormalMap"), (isNormalMap ? 1 : 0));

        }

        /// <summary>
        /// Builds a program whose fragment colour comes from GLSL expressions in mixString, which
        /// may use the generated variables: D is the Material_Diffuse sample, N the normal map with
        /// alpha set to 1, H that map's alpha, S the specular map with alpha 1, G its alpha, and I,
        /// R, O the red, green and blue of the fourth map. Returns the handle, or 0 when linking
        /// fails; the caller frees it with ClearAndCleanupMapExportMaterial.
        /// </summary>
        public static int CreateMapExportMaterial(String mixString, int format)
        {
            // Parse mix string
            String[] chVals = mixString.Split(';');

            // Missing fields become empty strings and fields past the fourth are ignored:
            // "D.r;D.g" yields "D.r", "D.g", "", "".
            String[] chSplit = {
                (chVals.Length >= 1 ? chVals[0] : ""),
                (chVals.Length >= 2 ? chVals[1] : ""),
                (chVals.Length >= 3 ? chVals[2] : ""),
                (chVals.Length >= 4 ? chVals[3] : "")
            };

            String vec = "";
            // Format 0 uses all four expressions, format 1 fixes alpha at 1.0, and format 2
            // repeats the first into RGB: "H.r;G.r" with format 2 gives vec4(H.r,H.r,H.r, 1.0).
            // Any other format leaves vec empty.
            if (format == 0) vec = chSplit[0] + "," + chSplit[1] + "," + chSplit[2] + "," + chSplit[3];
            if (format == 1) vec = chSplit[0] + "," + chSplit[1] + "," + chSplit[2] + ", 1.0";
            if (format == 2) vec = chSplit[0] + "," + chSplit[0] + "," + chSplit[0] + ", 1.0";

            // Generate shader
            string shader =
            "uniform sampler2D Material_Diffuse;" + '\n' +
            "uniform sampler2D Material_NormalAndHeight;" + '\n' +
            "uniform sampler2D Material_SpecularAndGloss;" + '\n' +
            "uniform sampler2D Material_SelfIllumReflectAmbOcc;" + '\n' +
            '\n' +
            "void main()" + '\n' +
            "{" + '\n' +
            "vec4 D = texture2D (Material_Diffuse, gl_TexCoord[0].st);" + '\n' +
            "vec4 N = texture2D (Material_NormalAndHeight, gl_TexCoord[0].st);" + '\n' +
            "vec4 H = vec4(N.a);" + '\n' +
            "N.a = 1.0;" + '\n' +
            "vec4 S = texture2D (Material_SpecularAndGloss, gl_TexCoord[0].st);" + '\n' +
            "vec4 G = vec4(S.a);" + '\n' +
            "S.a = 1.0;" + '\n' +
            "vec4 I = texture2D(Material_SelfIllumReflectAmbOcc, gl_TexCoord[0].st);" + '\n' +
            "vec4 R = vec4(I.g);" + '\n' +
            "vec4 O = vec4(I.b);" + '\n' +
            "I = vec4(I.r);" + '\n' +
            '\n' +
            "gl_FragColor = vec4(" + vec + ");" + '\n' +
            "}";

            // Linked below against the shared vertexShaderObject, so Initialize must have run and
            // CleanUp must not have.
            int fragmentShader = CreateShaderFromString(shader, ShaderType.FragmentShader);

            // Create program
            int newProgram = CreateAndLinkShaderProgram(vertexShaderObject, fragmentShader);

            // Deleting the fragment shader right after linking only flags it; it is freed together
            // with the program.
            GL.DeleteShader(fragmentShader);
            return newProgram;
        }

        /// <summary>
        /// Makes the export program current and points its four samplers at units 0 to 3, the same
        /// layout SetMaterial uses for the material maps.
        /// </summary>
        public static void SetMapExportMaterial(int shader)
        {
            GL.UseProgram(shader);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_Diffuse"), 0);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_NormalAndHeight"), 1);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_SpecularAndGloss"), 2);
            GL.Uniform1(GL.GetUniformLocation(shader, "Material_SelfIllumReflectAmbOcc"), 3);
        }

        /// <summary>
        /// Unbinds the program before deleting it and resets the active texture unit to 0, as
        /// ClearMaterial does; handle is one returned by CreateMapExportMaterial.
        /// </summary>
        public static void ClearAndCleanupMapExportMaterial(int handle)
        {
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.UseProgram(0);
            GL.DeleteProgram(handle);
        }

        /// <summary>
        /// Returns to the fixed-function pipeline with texture unit 0 active; SetMaterial calls
        /// this when given an unknown program name.
        /// </summary>
        public static void ClearMaterial()
        {
            GL.ActiveTexture(TextureUnit.Texture0);
            GL.UseProgram(0);
        }
    }
}
