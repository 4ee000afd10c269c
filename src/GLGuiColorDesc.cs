/*
 * Bundles the foreground and background colours a control uses in its idle, hover, click and
 * selected states, along with a set of shared presets. Controls read the pair that matches their
 * current state when drawing. Because this is a struct, each control holds its own copy.
 */
using System.Drawing;

namespace MindTexPro
{
    public struct GLGuiColorDesc
    {
        //Colors used for when there are different states
        public Color idleColor;
        public Color idleBgColor;
        public Color hoverColor;
        public Color hoverBgColor;
        public Color clickColor;
        public Color clickBgColor;
        public Color selectedColor;
        public Color selectedBgColor;
        /// <summary>
        /// Click copies the hover colours. The selected pair is the hover pair swapped:
        /// selectedBgColor takes hoverColor and selectedColor takes hoverBgColor.
        /// </summary>
        public GLGuiColorDesc(Color idleColor, Color idleBgColor, Color hoverColor, Color hoverBgColor) {
            this.idleColor = idleColor;
            this.idleBgColor = idleBgColor;
            this.hoverColor = hoverColor;
            this.hoverBgColor = hoverBgColor;
            clickColor = hoverColor;
            clickBgColor = hoverBgColor;
            selectedBgColor = hoverColor;
            selectedColor = hoverBgColor;
        }

        /// <summary>
        /// The selected pair is the click pair swapped: selectedBgColor takes clickColor and
        /// selectedColor takes clickBgColor.
        /// </summary>
        public GLGuiColorDesc(Color idleColor, Color idleBgColor, Color hoverColor, Color hoverBgColor, Color clickColor, Color clickBgColor) {
            this.idleColor = idleColor;
            this.idleBgColor = idleBgColor;
            this.hoverColor = hoverColor;
            this.hoverBgColor = hoverBgColor;
            this.clickColor = clickColor;
            this.clickBgColor = clickBgColor;
            selectedBgColor = clickColor;
            selectedColor = clickBgColor;
        }

        /// <summary>
        /// Sets all eight colours directly, with nothing derived.
        /// </summary>
        public GLGuiColorDesc(Color idleColor, Color idleBgColor, Color hoverColor, Color hoverBgColor, Color clickColor, Color clickBgColor, Color selectedColor, Color selectedBgColor) {
            this.idleColor = idleColor;
            this.idleBgColor = idleBgColor;
            this.hoverColor = hoverColor;
            this.hoverBgColor = hoverBgColor;
            this.clickColor = clickColor;
            this.clickBgColor = clickBgColor;
            this.selectedColor = selectedColor;
            this.selectedBgColor = selectedBgColor;
        }

        /// <summary>
        /// The presets are static struct fields, so assigning one to a control copies it, and
        /// editing a control's colorDesc leaves the preset unchanged. The foreground here is
        /// mid-grey when idle and white in the other states, over a transparent background, except
        /// for the grey selected background.
        /// </summary>
        public static GLGuiColorDesc DefaultButton = new GLGuiColorDesc(Color.FromArgb(255, 150, 150, 150), Color.Transparent, Color.White, Color.Transparent, Color.White, Color.Transparent, Color.White, Color.Gray);
        /// <summary>
        /// The inverse of DefaultButton: white when idle, and mid-grey when hovered or pressed.
        /// </summary>
        public static GLGuiColorDesc LightButton = new GLGuiColorDesc(Color.White, Color.Transparent, Color.FromArgb(255, 150, 150, 150), Color.Transparent, Color.FromArgb(255, 150, 150, 150), Color.Transparent, Color.White, Color.Gray);
        /// <summary>
        /// Transparent in every slot except the selected background, so only a selection shows.
        /// </summary>
        public static GLGuiColorDesc BlankButton = new GLGuiColorDesc(Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Gray);
        /// <summary>
        /// Built with the six-colour constructor, so selectedColor is the half-transparent grey and
        /// selectedBgColor is the opaque grey.
        /// </summary>
        public static GLGuiColorDesc DefaultSlider = new GLGuiColorDesc(Color.FromArgb(255, 60, 60, 60), Color.FromArgb(255, 32, 32, 32), Color.FromArgb(255, 80, 80, 80), Color.FromArgb(128, 71, 71, 71), Color.FromArgb(255, 80, 80, 80), Color.FromArgb(128, 71, 71, 71));
        /// <summary>
        /// White foreground over transparent in every state. The button forces this onto its
        /// children while hovered or pressed.
        /// </summary>
        public static GLGuiColorDesc DefaultImage = new GLGuiColorDesc(Color.White, Color.Transparent, Color.White, Color.Transparent, Color.White, Color.Transparent);
        public static GLGuiColorDesc DefaultPanel = new GLGuiColorDesc(Color.White, Color.FromArgb(255, 24, 24, 24), Color.White, Color.Transparent, Color.White, Color.Transparent);
        /// <summary>
        /// The idle foreground is white at alpha 150 of 255, so unselected items look dimmer than
        /// hovered ones.
        /// </summary>
        public static GLGuiColorDesc DefaultSingleSelect = new GLGuiColorDesc(Color.FromArgb(150, Color.White), Color.Transparent, Color.White, Color.Transparent, Color.White, Color.Transparent, Color.White, Color.FromArgb(180, Color.Gray));
        /// <summary>
        /// Built with the four-colour constructor, so click repeats hover and the selected state
        /// draws the translucent grey over a white background.
        /// </summary>
        public static GLGuiColorDesc DefaultScrollHandle = new GLGuiColorDesc(Color.White, Color.FromArgb(200, 60, 60, 60), Color.White, Color.FromArgb(200, 110, 110, 110));
        public static GLGuiColorDesc DefaultLabel = new GLGuiColorDesc(Color.White, Color.Transparent, Color.White, Color.Transparent, Color.White, Color.Transparent);
        public static GLGuiColorDesc TabGrayed = new GLGuiColorDesc(Color.FromArgb(255, 90, 90, 90), Color.Transparent, Color.FromArgb(255, 120, 120, 120), Color.Transparent, Color.FromArgb(255, 120, 120, 120), Color.Transparent);
        /// <summary>
        /// Transparent in all eight slots, unlike BlankButton, whose selected background stays
        /// grey.
        /// </summary>
        public static GLGuiColorDesc Transparent = new GLGuiColorDesc(Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent, Color.Transparent);
    }
}
