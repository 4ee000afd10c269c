/*
 * Base class of a GUI tree drawn with OpenGL inside a WinForms GL control. AddChild records the
 * parent's rectangle at that moment. Every read of bounds then recomputes the control's rectangle
 * from the parent's current bounds and the anchor flags, so layout follows resizing without any
 * stored layout state. Mouse and key events enter at a root and are passed to children depth
 * first, and each child reports through ref flags whether it changed state or claimed the input.
 * Visibility is inherited through every ancestor, while fade opacity comes only from the direct
 * parent. Fades advance through a per-frame callback added to the main window's active render
 * list.
 */
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using OpenTK;
using System.Windows.Forms;

namespace MindTexPro
{
    public class GLGuiControl
    {
        /// <summary>
        /// Lives in the same coordinate space as startParentBounds. It is the layout reference, not
        /// the current position; bounds computes the current position.
        /// </summary>
        public Point placementPos;
        /// <summary>
        /// The parent's bounds, captured in AddChild. Every anchor offset is measured from this
        /// rectangle.
        /// </summary>
        protected Rectangle startParentBounds;
        /// <summary>
        /// Copied from the parent in AddChild. While it is null, bounds skips all anchoring.
        /// </summary>
        protected GLControl parentGLControl;
        protected GLGuiControl parentGLGuiControl;
        public Size originalSize;
        public GLGuiAnchor anchor;
        public bool hovering;
        public bool clicking;
        public GLGuiColorDesc colorDesc; //A list of colors that this GUI control and its children will use when applicable!
        /// <summary>
        /// Negates the draw scale on that axis, mirroring the quad around the control's centre. Hit
        /// testing is unaffected.
        /// </summary>
        public bool flipXOnDraw;
        public bool flipYOnDraw;
        /// <summary>
        /// The control counts as hidden unless the GL control is strictly wider and strictly taller
        /// than this size.
        /// </summary>
        public Size minClientSizeForDisplay = new Size(0, 0);
        /// <summary>
        /// Applied last in bounds, after anchoring, so any growth from this clamp extends right and
        /// down.
        /// </summary>
        public Size minControlSize = new Size(0, 0);
        protected List<GLGuiControl> children = new List<GLGuiControl>();
        /// <summary>
        /// A scroll amount subtracted from each child's position, unless the child sets
        /// unaffectedByChildOffset. A positive Y moves the children up.
        /// </summary>
        public Point childOffset = new Point(0, 0);
        public bool unaffectedByChildOffset;
        /// <summary>
        /// When set, mouse downs outside bounds are not passed on, and mouse moves outside bounds
        /// clear the hover and click flags of all descendants.
        /// </summary>
        protected bool clipBounds;
        /// <summary>
        /// Set this when the texture handle is owned elsewhere, so that CleanUp in subclasses
        /// leaves the texture alive.
        /// </summary>
        public bool dontDeleteGlHandle;

        public delegate void guiCallback();

        public void ResetChildOffset() { childOffset = new Point(0, 0); }

        private bool _visible = true;
        public delegate bool visibleTestFn();
        public visibleTestFn visibleTest;
        public bool visible {
            // Combines the control's own flag, a size check on the GL control, the parent's
            // visible (which recurses up to the root) and visibleTest, which is called on every
            // read.
            get {
                bool v = _visible;
                if (parentGLControl != null)
                    v = v && parentGLControl.Width > minClientSizeForDisplay.Width && parentGLControl.Height > minClientSizeForDisplay.Height;
                if (parentGLGuiControl != null)
                    v = v && parentGLGuiControl.visible;
                if (visibleTest != null)
                    v = v && visibleTest();
                return v;
            }
            set {
                // OnMadeVisible fires only when the control's own flag goes from false to true,
                // whatever the ancestors' state. The flag starts true, so a control constructed as
                // visible never fires it.
                if (!_visible && value) {
                    _visible = value;
                    OnMadeVisible();
                }
                else {
                    _visible = value;
                }
            }
        }
        protected virtual void OnMadeVisible() { }

        public DoubleValue colorMulR = new DoubleValue(1, false, 0, 1);
        public DoubleValue colorMulG = new DoubleValue(1, false, 0, 1);
        public DoubleValue colorMulB = new DoubleValue(1, false, 0, 1);
        protected double fadeOpacity = 1;

        private double fadeVelocity = 0;
        public delegate void controlEffectCallback();
        private controlEffectCallback onFadeFinish;

        /// <summary>
        /// The fade starts from the current opacity, not from 1. onStart runs immediately, and
        /// onFinish replaces any pending finish callback.
        /// </summary>
        public void FadeOut(double fadeSpeed = 1, controlEffectCallback onStart = null, controlEffectCallback onFinish = null) {
            fadeVelocity = -1 * fadeSpeed;
            if (onStart != null)
                onStart();
            onFadeFinish = onFinish;
            MindTexWindow.main.activeRender.activeRenderProcessList.Add(fadeActiveRender);
        }
        public void FadeIn(double fadeSpeed = 1, controlEffectCallback onStart = null, controlEffectCallback onFinish = null) {
            // Visibility is raised first because fadeActiveRender makes no progress while the
            // control is hidden.
            visible = true;
            fadeVelocity = 1 * fadeSpeed;
            if (onStart != null)
                onStart();
            onFadeFinish = onFinish;
            MindTexWindow.main.activeRender.activeRenderProcessList.Add(fadeActiveRender);
        }
        public bool fadeActiveRender(double dt) {
            bool animFinished = false;

            // Example: fadeSpeed 2 and dt 0.1 change the opacity by 0.2 per call, so a fade out
            // from 1 ends on the fifth call. A control hidden by itself or by an ancestor makes no
            // progress and returns false.
            if (fadeVelocity != 0 && visible) {
                fadeOpacity += fadeVelocity * dt;
                if ((fadeVelocity > 0 && fadeOpacity >= 1) || (fadeVelocity < 0 && fadeOpacity <= 0)) {
                    animFinished = true;
                    // Any overshoot is clamped into the range 0 to 1, and ending at 0 hides the
                    // control.
                    fadeOpacity = Math.Min(1, Math.Max(0, fadeOpacity));
                    fadeVelocity = 0;
                    if (fadeOpacity == 0) {
                        visible = false;
                    }
                    else {
                        visible = true;
                    }
                    // The callback runs last and is cleared before it runs, so a fade it starts
                    // keeps its own visibility and finish callback.
                    if (onFadeFinish != null) {
                        controlEffectCallback finish = onFadeFinish;
                        onFadeFinish = null;
                        finish();
                    }
                }

            }

            // True only on the call that ends the fade.
            return animFinished;
        }

        /// <summary>
        /// Alpha is scaled by this control's fade opacity times the direct parent's, and each
        /// colour channel by its colorMul value. The results are truncated. Example: alpha 200 with
        /// own fade 0.5 and parent fade 0.5 gives alpha 50.
        /// </summary>
        protected Color NetInheritedColor(Color baseColor) {
            double tmpFadeOpacity = fadeOpacity;
            if (parentGLGuiControl != null)
                tmpFadeOpacity *= parentGLGuiControl.fadeOpacity;
            return Color.FromArgb((int)(baseColor.A * tmpFadeOpacity), (int)(baseColor.R * colorMulR.value), (int)(baseColor.G * colorMulG.value), (int)(baseColor.B * colorMulB.value));
        }

        /// <summary>
        /// visible is set through the property, so OnMadeVisible fires only if the flag was already
        /// false. No parent is set yet at this point.
        /// </summary>
        protected void BaseSetup(Point placementPos, Size size, GLGuiAnchor anchor, GLGuiColorDesc colorDesc, bool visible) {
            this.placementPos = placementPos;
            this.originalSize = size;
            this.anchor = anchor;
            this.visible = visible;
            this.colorDesc = colorDesc;
        }

        /// <summary>
        /// Copies the parent's current GL control and captures the parent's current bounds as the
        /// child's anchor reference, so anchoring works relative to the parent's layout at the time
        /// of this call. OnAddedAsChild runs after the child is in the list.
        /// </summary>
        public GLGuiControl AddChild(GLGuiControl child) {
            child.parentGLGuiControl = this;
            child.parentGLControl = parentGLControl;
            child.startParentBounds = bounds;
            children.Add(child);
            child.OnAddedAsChild();
            return child;
        }
        /// <summary>
        /// Only takes this control out of the parent's list. Its parent references stay set, and
        /// CleanUp is not called.
        /// </summary>
        public void RemoveFromParent() {
            if (parentGLGuiControl != null) {
                if (parentGLGuiControl.children.Contains(this)) {
                    parentGLGuiControl.children.Remove(this);
                }
            }
        }
        /// <summary>
        /// Each non-null child is cleaned up, which reaches its descendants, before the list is
        /// emptied.
        /// </summary>
        public void DestroyAndClearChildren() {
            for (int i = 0; i < children.Count; i++) {
                if (children[i] != null) {
                    children[i].CleanUp();
                    children[i] = null;
                }
            }
            children.Clear();
        }
        public virtual void OnAddedAsChild() { }

        protected Vector3 DrawScale {
            get {
                Rectangle currentBounds = bounds;
                float xs = currentBounds.Width * (flipXOnDraw ? -1 : 1);
                float ys = currentBounds.Height * (flipYOnDraw ? -1 : 1);
                return new Vector3(xs, ys, 1);
            }
        }
        protected Vector3 DrawPos {
            get {
                Rectangle currentBounds = bounds;
                // Float division keeps the half pixel: bounds (10,10,5x5) has its centre at
                // (12.5,12.5).
                return new Vector3(currentBounds.X + currentBounds.Width / 2f, currentBounds.Y + currentBounds.Height / 2f, 0);
            }
        }

        public Rectangle parentBounds {
            get {
                // Falls back to the control's own reference rectangle when it has no parent of
                // either kind.
                Rectangle pBounds = new Rectangle(placementPos, originalSize);
                if (parentGLGuiControl != null) {
                    pBounds = parentGLGuiControl.bounds;
                }
                else if (parentGLControl != null) {
                    pBounds = parentGLControl.Bounds;
                }
                return pBounds;
            }
        }

        public Rectangle bounds {
            get {
                Rectangle pBounds = parentBounds;
                Rectangle newBounds = new Rectangle(placementPos, originalSize);
                if (parentGLControl == null) {
                    return newBounds;
                }
                // topEdge keeps the distance to the parent's top as it was at AddChild, and
                // bottomEdge keeps the distance to its bottom. Example: with a start parent of
                // (0,0,100x100), placement Y 80 and the parent now 200 tall, topEdge is 80 and
                // bottomEdge is 180. Top alone gives 80, Bottom alone gives 180, and both give
                // 130. With neither flag, Y stays at placementPos.Y.
                int topEdge = pBounds.Top + (placementPos.Y - startParentBounds.Top);
                int bottomEdge = pBounds.Bottom + (placementPos.Y - startParentBounds.Bottom);
                if (anchor.HasFlag(GLGuiAnchor.Top)) {
                    if (anchor.HasFlag(GLGuiAnchor.Bottom)) {
                        newBounds.Y = (topEdge + bottomEdge) / 2;
                    }
                    else {
                        newBounds.Y = topEdge;
                    }
                }
                else {
                    if (anchor.HasFlag(GLGuiAnchor.Bottom)) {
                        newBounds.Y = bottomEdge;
                    }
                }
                // Percent scales the height by the parent's growth ratio, so 20 becomes 40 when
                // the parent goes from 100 to 200. Constant adds the parent's growth in pixels, so
                // 20 becomes 120, with a minimum of 1.
                if (anchor.HasFlag(GLGuiAnchor.VResizePercent) && startParentBounds.Height > 0) {
                    newBounds.Height = (int)(pBounds.Height * (float)originalSize.Height / startParentBounds.Height);
                }
                else if (anchor.HasFlag(GLGuiAnchor.VResizeConstant)) {
                    newBounds.Height = Math.Max(1, originalSize.Height + (parentBounds.Height - startParentBounds.Height));
                }

                // The same edge rules as the vertical ones, applied to X.
                int leftEdge = pBounds.Left + (placementPos.X - startParentBounds.Left);
                int rightEdge = pBounds.Right + (placementPos.X - startParentBounds.Right);
                if (anchor.HasFlag(GLGuiAnchor.Left)) {
                    if (anchor.HasFlag(GLGuiAnchor.Right)) {
                        newBounds.X = (leftEdge + rightEdge) / 2;
                    }
                    else {
                        newBounds.X = leftEdge;
                    }
                }
                else {
                    if (anchor.HasFlag(GLGuiAnchor.Right)) {
                        newBounds.X = rightEdge;
                    }
                }
                if (anchor.HasFlag(GLGuiAnchor.HResizePercent) && startParentBounds.Width > 0) {
                    newBounds.Width = (int)(pBounds.Width * (float)originalSize.Width / startParentBounds.Width);
                    // With Right anchoring, X moves left by the width gained so the right edge
                    // keeps its place. A width growing from 20 to 40 shifts X by -20.
                    if (anchor.HasFlag(GLGuiAnchor.Right)) {
                        newBounds.X -= (newBounds.Width - originalSize.Width);
                    }
                }
                else if (anchor.HasFlag(GLGuiAnchor.HResizeConstant)) {
                    newBounds.Width = Math.Max(1, originalSize.Width + (pBounds.Width - startParentBounds.Width));
                    if (anchor.HasFlag(GLGuiAnchor.Right)) {
                        newBounds.X -= (newBounds.Width - originalSize.Width);
                    }
                }
                
                
                // The scroll offset is applied after anchoring, so scrolling moves children
                // without resizing them.
                if (parentGLGuiControl != null && !unaffectedByChildOffset) {
                    newBounds.X -= parentGLGuiControl.childOffset.X;
                    newBounds.Y -= parentGLGuiControl.childOffset.Y;
                }
                if (newBounds.Width < minControlSize.Width)
                    newBounds.Width = minControlSize.Width;
                if (newBounds.Height < minControlSize.Height)
                    newBounds.Height = minControlSize.Height;
                return newBounds;
            }
        }

        /// <summary>
        /// Reads bounds on this control and on each descendant, depth first, and discards the
        /// results.
        /// </summary>
        public void UpdateBoundsHierarchy() {
            Rectangle _ = bounds;
            for (int i = 0; i < children.Count; i++) {
                children[i].UpdateBoundsHierarchy();
            }
        }

        /// <summary>
        /// Raises maxHeight, never lowers it, to the content height measured from this control's
        /// top with the scrolling undone, so the caller must seed it. Hidden children and their
        /// subtrees are skipped. Example: bounds.Y 100, a child bottom of 350, childOffset.Y 50 and
        /// padding 10 give 310.
        /// </summary>
        protected void GetScrollAreaHeight(ref int maxHeight, int scrollAreaEndPadding) {
            for (int i = 0; i < children.Count; i++) {
                if (children[i].visible) {
                    int childTop = children[i].bounds.Bottom + childOffset.Y - bounds.Y + scrollAreaEndPadding;
                    if (childTop > maxHeight)
                        maxHeight = childTop;
                    // The child measures from its own top, so the height is moved into its frame
                    // and back.
                    int childShift = children[i].bounds.Y + childOffset.Y - bounds.Y;
                    int childMaxHeight = maxHeight - childShift;
                    children[i].GetScrollAreaHeight(ref childMaxHeight, scrollAreaEndPadding);
                    maxHeight = childMaxHeight + childShift;
                }
            }
        }

        /// <summary>
        /// Each child gets its own flag starting at false, so every child receives the event
        /// whatever its siblings did. The results are ORed into isInteracting.
        /// </summary>
        public virtual void OnMouseDown(MouseEventArgs e, ref bool isInteracting) {
            if (clipBounds) {
                if (!bounds.Contains(e.Location))
                    return;
            }
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnMouseDown(e, ref childStateChanged);
                isInteracting = isInteracting || childStateChanged;
            }
        }
        /// <summary>
        /// Releases are passed on without clipping, so a child pressed inside a clipped parent
        /// still sees the release.
        /// </summary>
        public virtual void OnMouseUp(MouseEventArgs e, ref bool stateChanged) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnMouseUp(e, ref childStateChanged);
                stateChanged = stateChanged || childStateChanged;
            }
            
        }
        protected virtual void OnPreHoverClickCleared() { }
        private void ClearHoverClickRecursive(ref bool stateChanged, bool includeThis = true) { //Clear all hover/click states recursively down the hierarchy
            if (includeThis) {
                // The hook runs before the flags reset, so an override still sees the old hover
                // and click state.
                OnPreHoverClickCleared();
                stateChanged = stateChanged || hovering || clicking;
                hovering = clicking = false;
            }
            for (int i = 0; i < children.Count; i++) {
                children[i].ClearHoverClickRecursive(ref stateChanged);
            }
        }
        public virtual void OnMouseMove(MouseEventArgs e, ref bool stateChanged, ref bool isHovering) {
            if (clipBounds) {
                if (!bounds.Contains(e.Location)) {
                    // Descendants are cleared, but this control's own flags are left for the
                    // caller, and the move is not passed on.
                    ClearHoverClickRecursive(ref stateChanged, false);
                    return;
                }
            }
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                bool childIsHovering = false;
                children[i].OnMouseMove(e, ref childStateChanged, ref childIsHovering);
                stateChanged = stateChanged || childStateChanged;
                isHovering = isHovering || childIsHovering;
            }
        }
        /// <summary>
        /// Wheel and key events go to every child without clipping or visibility checks.
        /// </summary>
        public virtual void OnMouseWheel(MouseEventArgs e, ref bool isInteracting) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnMouseWheel(e, ref childStateChanged);
                isInteracting = isInteracting || childStateChanged;
            }
        }
        public virtual void OnMouseLeave(ref bool stateChanged) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnMouseLeave(ref childStateChanged);
                stateChanged = stateChanged || childStateChanged;
            }
        }
        public virtual void OnKeyDown(KeyEventArgs e, ref bool isInteracting) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnKeyDown(e, ref childStateChanged);
                isInteracting = isInteracting || childStateChanged;
            }
        }
        public virtual void OnKeyUp(KeyEventArgs e, ref bool isInteracting) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnKeyUp(e, ref childStateChanged);
                isInteracting = isInteracting || childStateChanged;
            }
        }
        public virtual void OnArrowKeys(Keys k, ref bool isInteracting) {
            for (int i = 0; i < children.Count; i++) {
                bool childStateChanged = false;
                children[i].OnArrowKeys(k, ref childStateChanged);
                isInteracting = isInteracting || childStateChanged;
            }
        }

        /// <summary>
        /// Draws nothing, children included. A subclass that has children must draw them itself.
        /// </summary>
        public virtual void Draw() {

        }

        

        /// <summary>
        /// Lets later drawing through only inside bounds, with the scissor test: OpenTK 1.1 under
        /// X11 gives the control no stencil buffer. A nested clip replaces the outer one.
        /// </summary>
        protected void BoundsClipDrawStart() {
            GL.Enable(EnableCap.ScissorTest);
            // GL's scissor origin is bottom-left, so Y is flipped against the main GL control's
            // height. A height of 600 and bounds (0,100,50x50) give a scissor y of 450.
            GL.Scissor(bounds.X, MindTexWindow.main.MainGLControl.Height - bounds.Bottom, bounds.Width, bounds.Height);
        }
        /// <summary>
        /// Only disables the test.
        /// </summary>
        protected void BoundsClipDrawEnd() {
            GL.Disable(EnableCap.ScissorTest);
        }

        /// <summary>
        /// Releases resources depth first but leaves the children list intact.
        /// </summary>
        public virtual void CleanUp() {
            for (int i = 0; i < children.Count; i++) {
                children[i].CleanUp();
            }
        }
    }
}
