/*
 * Drives the main viewport of the active project. Draw renders either a flat 2D view of one map
 * slot or a lit 3D model, and the mouse handlers turn drags and wheel steps into camera, pan,
 * zoom, light and UV changes stored on MTProject.active. SetupProjection must run with the
 * viewport size before Draw, because Draw loads the matrices it builds. A press hides the cursor,
 * each move measures the offset from the press point and warps the cursor back, and release shows
 * it again. The toggle methods register per-frame callbacks with the render manager.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using OpenTK;
using OpenTK.Graphics;

namespace MindTexPro
{
    public class WorkSpace
    {
        /// <summary>
        /// The slot whose composite texture Draw shows in 2D mode; while it is null, the 2D view
        /// draws nothing.
        /// </summary>
        public MTMapSlot mapSlotToShow2dView;
        public MindTexWindow appInst;
        public bool animatingCamera = false;
        public bool animatingUvs = false;

        /// <summary>
        /// Accumulated by ActiveRenderAnimateUVs and added to the project's UV offset in Draw's
        /// texture matrix; it is never wrapped, so it keeps growing while animation runs.
        /// </summary>
        public Vector2 animatedUVOffset = Vector2.Zero;

        /// <summary>
        /// Scales the rotation and zoom step sizes below; at 1, rotation is 0.075 degrees per pixel
        /// of drag.
        /// </summary>
        float mouseSensitivity = 1f;
        /// <summary>
        /// Limit on the length of panOffset, which IncPan enforces by rescaling the vector rather
        /// than clamping each axis.
        /// </summary>
        const float maxPanOffsetDist = 3.5f;

        float camRotationSpeed { get { return mouseSensitivity * 0.075f; } }
        float camZoom3DSpeed { get { return mouseSensitivity * 0.2f; } }
        float camZoom2DSpeed { get { return mouseSensitivity * 0.125f; } }
        const float _cameraMinDist = 0.5f;
        float cameraMinDist
        {
            get
            {
                return (appInst.workPanelGUI == null) ? _cameraMinDist : (_cameraMinDist * (1f - (float)appInst.workPanelGUI.workPanelOffsetLerp) + _cameraMinDist * (float)appInst.workPanelGUI.workPanelOffsetLerp);
            }
        }
        const float cameraMaxDist = 7f;
        /// <summary>
        /// The 2D zoom range runs from 1/16x to 8x and is applied in IncZoom.
        /// </summary>
        const float maxZoom2D = 8f;
        const float minZoom2D = 0.0625f;

        /// <summary>
        /// HasCursorFocus is true between a press and its release, while the cursor is hidden;
        /// HasHoverFocus is only read in this class and gates wheel and move handling.
        /// </summary>
        public bool HasCursorFocus = false;
        public bool HasHoverFocus = false;

        /// <summary>
        /// Screen position at the press. Moves measure from it and warp the cursor back to it, so
        /// each event sees only the movement since the previous one.
        /// </summary>
        Point cursorClickPos;

        Matrix4 perspectiveMatrix;
        Matrix4 ortho2DMatrix;

        public WorkSpace(MindTexWindow applicationInstance)
        {
            appInst = applicationInstance;
        }

        /// <summary>
        /// A zero height would divide by zero in the aspect ratio, so the previous matrices are
        /// kept. The ortho matrix puts the origin at the top left with y pointing down, matching
        /// window pixel coordinates.
        /// </summary>
        public void SetupProjection(float width, float height)
        {
            if (height == 0) return;
            perspectiveMatrix = Matrix4.CreatePerspectiveFieldOfView((float)(System.Math.PI / 4.0d), width / height, 0.1f, 1000f);
            ortho2DMatrix = Matrix4.CreateOrthographicOffCenter(0, width, height, 0, -1f, 1f);
        }

        public void CleanUp()
        {
            MTProject.active.CleanUp(false);
        }

        public void Draw()
        {
            MTProject mtProject = MTProject.active;
            if (mtProject.isEmpty) return;

            if (mtProject.show2DDisplay.value)
            {
                if (mapSlotToShow2dView == null) return;
                GL.MatrixMode(MatrixMode.Projection);
                GL.LoadMatrix(ref ortho2DMatrix);
                GL.Disable(EnableCap.DepthTest);

                GL.MatrixMode(MatrixMode.Modelview);
                GL.LoadIdentity();

                SizeF texSize = new SizeF(MTProject.active.textureDisplayWidth.value, MTProject.active.textureDisplayHeight.value);
                SizeF guiSize = appInst.workPanelGUI.bounds.Size;
                // Horizontal shift scaled by 1 - workPanelOffsetLerp, so it is zero when that lerp
                // is 1; it is also subtracted from the X clamp so the allowed range moves with the
                // shifted centre.
                float extraOffset = (appInst.Bounds.Width - guiSize.Width) * 0.8f * (float)(1.0 - appInst.workPanelGUI.workPanelOffsetLerp) * (guiSize.Width / appInst.Bounds.Width);
                // The clamps keep at least 64 screen pixels of the texture in view. For example,
                // at zoom 2 in a 1000-pixel-wide window with a 512-wide texture, maxX is
                // (500+512)/2 - 32 = 474 texture-scale units.
                float maxX = ((appInst.Bounds.Width / mtProject.zoom2DView) + texSize.Width) / 2 - 64.0f / mtProject.zoom2DView;
                float maxY = ((appInst.Bounds.Height / mtProject.zoom2DView) + texSize.Height) / 2 - 64.0f / mtProject.zoom2DView;
                mtProject.offset2DView.X = Math.Min(maxX - extraOffset / mtProject.zoom2DView, Math.Max(-maxX - extraOffset / mtProject.zoom2DView, mtProject.offset2DView.X));
                mtProject.offset2DView.Y = Math.Min(maxY, Math.Max(-maxY, mtProject.offset2DView.Y));
                // Transforms apply in this order: window centre, zoom, pan, then scaling the unit
                // quad to texture size. Offsets are therefore measured after zoom, which is why
                // mouse drags divide by zoom2DView.
                GL.Translate(appInst.Bounds.Width / 2f + extraOffset, appInst.Bounds.Height / 2f, 0f);
                GL.Scale(mtProject.zoom2DView, mtProject.zoom2DView, 1.0f);
                GL.Translate(mtProject.offset2DView.X, mtProject.offset2DView.Y, 0f);
                GL.Scale(texSize.Width, texSize.Height, 1.0f);
                GL.Color4(Color.White);
                // Bind all enabled texture maps
                mapSlotToShow2dView.BindCompositeTexture(TextureUnit.Texture0, true);
                GLMaterialManager.SetFlatMaterial(mapSlotToShow2dView.displayChannelR, mapSlotToShow2dView.displayChannelG, mapSlotToShow2dView.displayChannelB, mapSlotToShow2dView.displayChannelA);
                GLGeometryManager.DrawQuad();
                GLMaterialManager.ClearMaterial();
                return;
            }
            else
            {
                GL.Enable(EnableCap.CullFace);

                // With two-sided drawing, pass 0 draws back faces using front culling and passes
                // flipNormals = 1 to the materials, then pass 1 draws front faces; otherwise only
                // pass 1 runs.
                for (int i = MTProject.active.draw2Sided.value ? 0 : 1; i < 2; i++)
                {
                    int flipNormals = 0;
                    if (i == 0)
                    {
                        GL.CullFace(CullFaceMode.Front);
                        flipNormals = 1;
                    }
                    else GL.CullFace(CullFaceMode.Back);

                    GL.MatrixMode(MatrixMode.Projection);
                    GL.LoadMatrix(ref perspectiveMatrix);
                    GL.MatrixMode(MatrixMode.Modelview);
                    GL.Enable(EnableCap.DepthTest);
                    GL.LoadIdentity();

                    // Clamped again on every draw, so whatever cameraDistance the project holds is
                    // brought into range before use.
                    mtProject.cameraDistance = Math.Min(cameraMaxDist, Math.Max(cameraMinDist, mtProject.cameraDistance));
                    // Sideways camera shift proportional to aspect ratio and to 1 -
                    // workPanelOffsetLerp, scaled by distance so its on-screen size stays the same
                    // under perspective at every zoom. Eye and look-at point both shift by it, so
                    // the view direction does not change.
                    float panOffsetZ = (float)(-1.12f * appInst.Width / appInst.Height * (1.0 - appInst.workPanelGUI.workPanelOffsetLerp)) * (mtProject.cameraDistance / cameraMaxDist);
                    float toRadians = (float)(Math.PI / 180.0);
                    Vector3 cameraPos = new Vector3(panOffsetZ, 0f, mtProject.cameraDistance);
                    // Camera orbit: rotate about X, then Y (OpenTK's row-vector order applies the
                    // left matrix first), then translate by panOffset, so panning moves both eye
                    // and target.
                    Matrix4 rotationMatrix = Matrix4.CreateRotationX(-mtProject.cameraAngleX * toRadians) * Matrix4.CreateRotationY(-mtProject.cameraAngleY * toRadians);
                    cameraPos = Vector3.TransformPosition(cameraPos, rotationMatrix * Matrix4.CreateTranslation(mtProject.panOffset));
                    Vector3 cameraAcquirePoint = Vector3.TransformPosition(new Vector3(panOffsetZ, 0f, 0f), rotationMatrix * Matrix4.CreateTranslation(mtProject.panOffset));

                    Matrix4 cameraMatrix = Matrix4.LookAt(cameraPos, cameraAcquirePoint, Vector3.UnitY);
                    GL.LoadMatrix(ref cameraMatrix);

                    // With both lights on, they are spread lightSpread degrees apart around
                    // lightAngleY, half each way; a single light sits exactly at lightAngleY.
                    float lightAngleOffset = (mtProject.useLightA.value && mtProject.useLightB.value) ? (float)mtProject.lightSpread.value / 2 : 0f;
                    Vector3 l0position = new Vector3(0f, 0f, (float)mtProject.lightDistance.value);
                    l0position = Vector3.TransformPosition(l0position, Matrix4.CreateRotationX(mtProject.lightAngleX * toRadians) * Matrix4.CreateRotationY((mtProject.lightAngleY - lightAngleOffset) * toRadians));
                    // The lights are also rotated by the camera orbit, so they keep their place
                    // relative to the view as the camera turns.
                    l0position = Vector3.TransformPosition(l0position, rotationMatrix);
                    Vector3 l1position = new Vector3(0f, 0f, (float)mtProject.lightDistance.value);
                    l1position = Vector3.TransformPosition(l1position, Matrix4.CreateRotationX(mtProject.lightAngleX * toRadians) * Matrix4.CreateRotationY((mtProject.lightAngleY + lightAngleOffset) * toRadians));
                    l1position = Vector3.TransformPosition(l1position, rotationMatrix);
                    Vector3 ambientColor = new Vector3((float)MTProject.active.lightAmbientColorR.value, (float)MTProject.active.lightAmbientColorG.value, (float)MTProject.active.lightAmbientColorB.value) * (float)MTProject.active.ambientIntensity.value;
                    Vector3 l0color = new Vector3((float)MTProject.active.lightAColorR.value, (float)MTProject.active.lightAColorG.value, (float)MTProject.active.lightAColorB.value) * (float)MTProject.active.lightIntensity.value;
                    Vector3 l1color = new Vector3((float)MTProject.active.lightBColorR.value, (float)MTProject.active.lightBColorG.value, (float)MTProject.active.lightBColorB.value) * (float)MTProject.active.lightIntensity.value;

                    // The indicator spheres are drawn with texture 0 bound, in plain light colour,
                    // at world-space positions before the conversion below.
                    if (mtProject.showLightIndicators.value)
                    {
                        GL.BindTexture(TextureTarget.Texture2D, 0);
                        if (mtProject.useLightA.value)
                        {
                            GL.PushMatrix();
                            GL.Color3(l0color);
                            GL.Translate(l0position);
                            GL.Scale(0.02f, 0.02f, 0.02f);
                            GLGeometryManager.DrawModel("Sphere");
                            GL.PopMatrix();
                        }
                        if (mtProject.useLightB.value)
                        {
                            GL.PushMatrix();
                            GL.Color3(l1color);
                            GL.Translate(l1position);
                            GL.Scale(0.02f, 0.02f, 0.02f);
                            GLGeometryManager.DrawModel("Sphere");
                            GL.PopMatrix();
                        }
                    }

                    // Converts the lights and the eye into view space for the materials; the
                    // indicators above needed world space, so this step must come after them.
                    l0position = Vector3.TransformPosition(l0position, cameraMatrix);
                    l1position = Vector3.TransformPosition(l1position, cameraMatrix);
                    cameraPos = Vector3.TransformPosition(cameraPos, cameraMatrix);

                    GL.Color4(Color.White);

                    MTProject.active.BindAllMapSlotComposites();

                    // Draw skybox
                    if (MTProject.active.showSkybox.value && MTProject.active.environmentMap != 0)
                    {
                        // The skybox is scaled 200x on the current modelview, and the camera
                        // matrix is reloaded afterwards so the model is not drawn scaled.
                        GL.Scale(new Vector3(200f, 200f, 200f));
                        GLMaterialManager.SetMaterial("Skybox", ref cameraMatrix, cameraPos, l0position, l1position, mtProject.useLightA.value ? l0color : Vector3.Zero, mtProject.useLightB.value ? l1color : Vector3.Zero, ambientColor, 0f, 0f, 0f, MTProject.active.mapSlotsEnabled, flipNormals);
                        GLGeometryManager.DrawCube();
                        GLMaterialManager.ClearMaterial();
                        GL.LoadMatrix(ref cameraMatrix);
                    }
                    // Draw model
                    GL.ActiveTexture(TextureUnit.Texture0);
                    // The texture matrix on unit 0 applies UV offset (plus animated scroll) and
                    // tiling to the model's texcoords. It is reset to identity after the model so
                    // the next pass starts from identity.
                    GL.MatrixMode(MatrixMode.Texture);
                    GL.LoadIdentity();
                    GL.Translate(MTProject.active.textureUOffset.value + animatedUVOffset.X, MTProject.active.textureVOffset.value + animatedUVOffset.Y, 1.0);
                    GL.Scale(MTProject.active.textureUScaling.value, MTProject.active.textureVScaling.value, 1.0);
                    GL.MatrixMode(MatrixMode.Modelview);
                    GLMaterialManager.SetMaterial("Default3D", ref cameraMatrix, cameraPos, l0position, l1position, mtProject.useLightA.value ? l0color : Vector3.Zero, mtProject.useLightB.value ? l1color : Vector3.Zero, ambientColor, (float)MTProject.active.heightDisplacement.value, (float)MTProject.active.specularIntensity.value, (float)MTProject.active.glossIntensity.value, MTProject.active.mapSlotsEnabled, flipNormals);

                    GLGeometryManager.DrawModel(MTProject.active.displayModelName);
                    GLMaterialManager.ClearMaterial();

                    GL.MatrixMode(MatrixMode.Texture);
                    GL.LoadIdentity();
                }
            }

            // Reached only after the 3D passes, since the 2D branch returns early. The wireframe
            // rebuilds the same camera with no texture or material, draws in line mode and
            // restores fill mode afterwards.
            GL.Disable(EnableCap.CullFace);
            if (MTProject.active.showWireframe.value)
            {
                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, 0);
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                GL.LoadIdentity();

                mtProject.cameraDistance = Math.Min(cameraMaxDist, Math.Max(cameraMinDist, mtProject.cameraDistance));
                float panOffsetZ = (float)(-1.12f * appInst.Width / appInst.Height * (1.0 - appInst.workPanelGUI.workPanelOffsetLerp)) * (mtProject.cameraDistance / cameraMaxDist);
                float toRadians = (float)(Math.PI / 180.0);
                Vector3 cameraPos = new Vector3(panOffsetZ, 0f, mtProject.cameraDistance);
                Matrix4 rotationMatrix = Matrix4.CreateRotationX(-mtProject.cameraAngleX * toRadians) * Matrix4.CreateRotationY(-mtProject.cameraAngleY * toRadians);
                cameraPos = Vector3.TransformPosition(cameraPos, rotationMatrix * Matrix4.CreateTranslation(mtProject.panOffset));
                Vector3 cameraAcquirePoint = Vector3.TransformPosition(new Vector3(panOffsetZ, 0f, 0f), rotationMatrix * Matrix4.CreateTranslation(mtProject.panOffset));
                Matrix4 cameraMatrix = Matrix4.LookAt(cameraPos, cameraAcquirePoint, Vector3.UnitY);
                GL.LoadMatrix(ref cameraMatrix);
                GL.Color4(Color.White);
                GLGeometryManager.DrawModel(MTProject.active.displayModelName);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            }
        }

        public bool OnMouseWheel(MouseEventArgs e)
        {
            if (MTProject.active.isEmpty)
                return false;
            if (HasHoverFocus == true && e.Delta != 0)
            {
                if (Control.ModifierKeys == Keys.Control)
                {
                    // Ctrl+wheel changes tiling by 0.25 per event whatever the delta's size; a
                    // negative delta increases tiling.
                    MTProject.active.textureUScaling.value += 0.25 * Math.Sign(-e.Delta);
                    MTProject.active.textureVScaling.value += 0.25 * Math.Sign(-e.Delta);
                    MindTexWindow.main.workPanelGUI.forceUvTilingLabelUpdate();
                }
                else IncZoom(e.Delta);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the sign of delta is used, so each call is one step. In 2D, zoom is multiplied by
        /// 1.125 going up or 0.875 going down at sensitivity 1, then clamped to 1/16..8. In 3D,
        /// distance changes by 0.2 per step and is clamped to the camera range.
        /// </summary>
        public void IncZoom(int delta)
        {
            MTProject mtProject = MTProject.active;
            if (mtProject.show2DDisplay.value)
            {
                mtProject.zoom2DView *= 1.0f + Math.Sign(delta) * camZoom2DSpeed;
                mtProject.zoom2DView = Math.Min(maxZoom2D, Math.Max(minZoom2D, mtProject.zoom2DView));
            }
            else
            {
                mtProject.cameraDistance -= Math.Sign(delta) * camZoom3DSpeed;
                mtProject.cameraDistance = Math.Min(cameraMaxDist, Math.Max(cameraMinDist, mtProject.cameraDistance));
            }
        }

        public bool OnMouseMove(MouseEventArgs e)
        {
            if (MTProject.active.isEmpty)
                return false;

            MTProject mtProject = MTProject.active;
            if (HasHoverFocus == false) return false;
            // Drags are handled only between press and release; other moves fall through and
            // return false.
            if (HasCursorFocus == true)
            {
                // Left drag orbits the 3D camera or pans the 2D view, and middle drag also pans in
                // 2D. 2D pan steps are divided by zoom so the image keeps pace with the cursor at
                // any zoom.
                if (e.Button == MouseButtons.Left || (e.Button == MouseButtons.Middle && mtProject.show2DDisplay.value))
                {
                    if (mtProject.show2DDisplay.value)
                    {
                        mtProject.offset2DView.X -= (cursorClickPos.X - Cursor.Position.X) / mtProject.zoom2DView;
                        mtProject.offset2DView.Y -= (cursorClickPos.Y - Cursor.Position.Y) / mtProject.zoom2DView;
                    }
                    else
                    {
                        mtProject.cameraAngleY -= (cursorClickPos.X - Cursor.Position.X) * camRotationSpeed;
                        mtProject.cameraAngleX -= (cursorClickPos.Y - Cursor.Position.Y) * camRotationSpeed;
                        // Pitch stays within plus or minus 89 degrees so the view direction never
                        // lines up with LookAt's up vector.
                        mtProject.cameraAngleX = Math.Min(89f, Math.Max(-89f, mtProject.cameraAngleX));
                    }
                    // Under Mono, setting the position queues another move even when the cursor
                    // is already there, so each move would queue the next and the release would
                    // never be read.
                    if (Cursor.Position != cursorClickPos) Cursor.Position = cursorClickPos;
                    return true;
                }
                else if (e.Button == MouseButtons.Middle)
                {
                    // Middle drag in 3D pans the camera and its target. The extra 0.01 factor
                    // gives 0.00075 world units per pixel at sensitivity 1, and the Y difference
                    // is negated before use.
                    float diffX = (cursorClickPos.X - Cursor.Position.X) * camRotationSpeed * 0.01f;
                    float diffY = -(cursorClickPos.Y - Cursor.Position.Y) * camRotationSpeed * 0.01f;
                    IncPan(diffX, diffY);
                    if (Cursor.Position != cursorClickPos) Cursor.Position = cursorClickPos;
                    return true;
                }
                else if (e.Button == MouseButtons.Right && !mtProject.show2DDisplay.value)
                {
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        // Ctrl+right drag moves the UV offsets by a step scaled by tiling, and the
                        // result is wrapped into [0, 1): for example, 1.3 becomes 0.3 and -0.2
                        // becomes 0.8.
                        double scale = 0.00035;
                        double uvOffset = MTProject.active.textureUOffset.value + (cursorClickPos.X - Cursor.Position.X) * scale * MTProject.active.textureUScaling.value;
                        uvOffset = uvOffset - Math.Floor(uvOffset);
                        MTProject.active.textureUOffset.value = uvOffset;
                        uvOffset = MTProject.active.textureVOffset.value + (cursorClickPos.Y - Cursor.Position.Y) * scale * MTProject.active.textureVScaling.value;
                        uvOffset = uvOffset - Math.Floor(uvOffset);
                        MTProject.active.textureVOffset.value = uvOffset;
                        MindTexWindow.main.workPanelGUI.forceUvTilingLabelUpdate();
                    }
                    else
                    {
                        // A plain right drag moves the lights, clamped to plus or minus 100
                        // degrees of yaw and 75 of pitch.
                        mtProject.lightAngleY -= (cursorClickPos.X - Cursor.Position.X) * camRotationSpeed;
                        mtProject.lightAngleX -= (cursorClickPos.Y - Cursor.Position.Y) * camRotationSpeed;
                        mtProject.lightAngleY = Math.Min(100f, Math.Max(-100f, mtProject.lightAngleY));
                        mtProject.lightAngleX = Math.Min(75f, Math.Max(-75f, mtProject.lightAngleX));
                    }
                    if (Cursor.Position != cursorClickPos) Cursor.Position = cursorClickPos;
                    return true;
                }
            }
            return false;
        }

        public void IncPan(float deltaX, float deltaY)
        {
            MTProject mtProject = MTProject.active;
            float toRadians = (float)(Math.PI / 180.0);
            Matrix4 rotationX = Matrix4.CreateRotationX(-mtProject.cameraAngleX * toRadians);
            Matrix4 rotationY = Matrix4.CreateRotationY(-mtProject.cameraAngleY * toRadians);
            // The up vector follows both pitch and yaw, while the side vector uses yaw only, so
            // horizontal drags stay level.
            Vector3 upVec = Vector3.TransformVector(Vector3.UnitY, rotationX * rotationY);
            Vector3 sideVec = Vector3.TransformVector(Vector3.UnitX, rotationY);

            mtProject.panOffset += (upVec * deltaY + sideVec * deltaX);
            // Over-long offsets are scaled back onto a sphere of radius 3.5 with their direction
            // kept: (3, 3, 0), of length about 4.24, becomes about (2.47, 2.47, 0).
            if (mtProject.panOffset.Length > maxPanOffsetDist) mtProject.panOffset = mtProject.panOffset.Normalized() * maxPanOffsetDist;
        }

        public bool OnMouseDown(MouseEventArgs e)
        {
            if (MTProject.active.isEmpty)
                return false;
            // The press point is recorded on every press, even one that does not take focus.
            cursorClickPos = Cursor.Position;

            if (HasCursorFocus == false)
            {
                HasCursorFocus = true;
                // OnMouseUp shows the cursor again; HasCursorFocus keeps each Hide paired with one
                // Show.
                Cursor.Hide();
                return true;
            }
            return false;
        }

        public bool OnMouseUp(MouseEventArgs e)
        {
            if (MTProject.active.isEmpty)
                return false;

            if (HasCursorFocus == true)
            {
                HasCursorFocus = false;
                Cursor.Show();
                return true;
            }
            return false;
        }

        public void ToggleAnimateCamera()
        {
            animatingCamera = !animatingCamera;
            if (animatingCamera)
            {
                // The callbacks return the negated flag, so they report true once the toggle turns
                // animation off.
                MindTexWindow.main.activeRender.activeRenderProcessList.Add(new ActiveRenderManager.activeRenderProcess(ActiveRenderAnimateCamera));
            }
        }

        bool ActiveRenderAnimateCamera(double dt)
        {
            // Spins the camera by 27 degrees per unit of dt at sensitivity 1 (0.075 × 360).
            MTProject.active.cameraAngleY += (float)(dt * camRotationSpeed * 360.0);
            return !animatingCamera;
        }

        public void ToggleAnimateUVs()
        {
            animatingUvs = !animatingUvs;
            if (animatingUvs)
            {
                MindTexWindow.main.activeRender.activeRenderProcessList.Add(new ActiveRenderManager.activeRenderProcess(ActiveRenderAnimateUVs));
            }
        }

        bool ActiveRenderAnimateUVs(double dt)
        {
            // Scroll speeds are in UV units per unit of dt.
            animatedUVOffset.X += (float)(dt * MTProject.active.textureUScrollSpeed.value);
            animatedUVOffset.Y += (float)(dt * MTProject.active.textureVScrollSpeed.value);
            return !animatingUvs;
        }
    }
}
