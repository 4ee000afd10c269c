using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MindTexPro
{
    class VirtualBorders
    {
        Form ParentForm = null;
        int ResizeBorderThickness = 10;
        int TopBorderThickness = 30;
        Rectangle R0 = new Rectangle();
        Rectangle R1 = new Rectangle();
        Rectangle R2 = new Rectangle();
        Rectangle R3 = new Rectangle();
        Rectangle R4 = new Rectangle();
        Rectangle R5 = new Rectangle();
        Rectangle R6 = new Rectangle();
        Rectangle R7 = new Rectangle();
        Rectangle R8 = new Rectangle();
        Rectangle R9 = new Rectangle();
        Point RESIZEDESTINATION = new Point();
        Point RESIZESTART = new Point();
        Point MOUSEPOS = new Point();
        bool ISMOVING = false;
        bool ISRESIZING;
        bool ISRESIZINGTOPLEFT;
        bool ISRESIZINGTOP;
        bool ISRESIZINGTOPRIGHT;
        bool ISRESIZINGRIGHT;
        bool ISRESIZINGLEFT;
        bool ISRESIZINGBOTTOMRIGHT;
        bool ISRESIZINGBOTTOM;
        bool ISRESIZINGBOTTOMLEFT;
        bool isMaximized;
        bool isFullscreened;
        bool doubleClickInProgress = false;
        public bool IsMaximized { get { return isMaximized; } }
        public bool IsFullscreened { get { return isFullscreened; } }


        Stopwatch lastMouseDown = new Stopwatch();
        Point lastClickLoc = new Point(0, 0);

        public VirtualBorders(Form parentForm, int resizeBorderThickness = 10, int topBorderThickness = 30)
        {
            ParentForm = parentForm;
            ResizeBorderThickness = resizeBorderThickness;
            TopBorderThickness = topBorderThickness;
        }
        /// <summary>
        /// Rebuilds the nine hit zones from the current client area, so it has to run after every
        /// size change; until the first call all zones are empty and nothing is hit. With an
        /// 800x600 client area and thickness 10: R1 is 0,0 10x10, R2 is 10,0 780x10, R3 is 790,0,
        /// R4 is 0,10 10x580, R5 is 10,10 780x30, R6 is 790,10 10x580, R7 is 0,590, R8 is 10,590
        /// and R9 is 790,590.
        /// </summary>
        public void Paint()
        {
            // Virtual Borders
            Rectangle c = ParentForm.ClientRectangle;
            R1 = new Rectangle(new Point(c.X, c.Y), new Size(ResizeBorderThickness, ResizeBorderThickness));
            R2 = new Rectangle(new Point(c.X + R1.Width, c.Y), new Size(c.Width - (R1.Width * 2), R1.Height));
            R3 = new Rectangle(new Point(c.X + R1.Width + R2.Width, c.Y), new Size(ResizeBorderThickness, ResizeBorderThickness));

            R4 = new Rectangle(new Point(c.X, c.Y + R1.Height), new Size(R1.Width, c.Height - (R1.Width * 2)));
            // The title bar sits inside the border ring, below R2 and between R4 and R6, so it
            // never overlaps a resize zone.
            R5 = new Rectangle(new Point(c.X + R4.Width, c.Y + R1.Height), new Size(R2.Width, TopBorderThickness)); // Title Bar
            R6 = new Rectangle(new Point(c.X + R4.Width + R5.Width, c.Y + R1.Height), new Size(R3.Width, R4.Height));

            R7 = new Rectangle(new Point(c.X, c.Y + R1.Height + R4.Height), new Size(ResizeBorderThickness, ResizeBorderThickness));
            R8 = new Rectangle(new Point(c.X + R7.Width, c.Y + R1.Height + R4.Height), new Size(c.Width - (R7.Width * 2), R7.Height));
            R9 = new Rectangle(new Point(c.X + R7.Width + R8.Width, c.Y + R1.Height + R4.Height), new Size(ResizeBorderThickness, ResizeBorderThickness));
        }

        public bool MouseMove(MouseEventArgs e, Point mousePosition)
        {
            bool handled = false;
            RESIZEDESTINATION = ParentForm.PointToScreen(new Point(e.X, e.Y));
            R0 = ParentForm.Bounds;
            if (ParentForm.Capture)
            {
                if (ISMOVING)
                {
                    handled = true;
                    // MOUSEPOS holds the grab point in client coordinates, so subtracting it keeps
                    // that point under the cursor. This relies on the client origin matching the
                    // window origin, which holds for a borderless form.
                    ParentForm.Location = new Point(mousePosition.X - MOUSEPOS.X, mousePosition.Y - MOUSEPOS.Y);
                }
                else if (ISRESIZING)
                {
                    handled = true;
                    // Left and top edges move the origin by the delta and shrink the size by the
                    // same amount, so the opposite edge stays put.
                    Point p = new Point(RESIZEDESTINATION.X - RESIZESTART.X, RESIZEDESTINATION.Y - RESIZESTART.Y);
                    if (ISRESIZINGTOPLEFT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X + p.X, R0.Y + p.Y, R0.Width - p.X, R0.Height - p.Y);
                    }
                    else if (ISRESIZINGTOP)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X, R0.Y + p.Y, R0.Width, R0.Height - p.Y);
                    }
                    else if (ISRESIZINGTOPRIGHT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X, R0.Y + p.Y, R0.Width + p.X, R0.Height - p.Y);
                    }
                    else if (ISRESIZINGLEFT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X + p.X, R0.Y, R0.Width - p.X, R0.Height);
                    }
                    else if (ISRESIZINGRIGHT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X, R0.Y, R0.Width + p.X, R0.Height);
                    }
                    else if (ISRESIZINGBOTTOMLEFT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X + p.X, R0.Y, R0.Width - p.X, R0.Height + p.Y);
                    }
                    else if (ISRESIZINGBOTTOM)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X, R0.Y, R0.Width, R0.Height + p.Y);
                    }
                    else if (ISRESIZINGBOTTOMRIGHT)
                    {
                        ParentForm.Bounds = new Rectangle(R0.X, R0.Y, R0.Width + p.X, R0.Height + p.Y);
                    }
                    // R0 is reread from the form on each move, so the delta has to be per event;
                    // otherwise the total drag would be applied again every time. A start of 100
                    // and a move to 105 widens by 5, and 105 becomes the next start.
                    RESIZESTART = RESIZEDESTINATION;
                }
            }
            else if (!e.Button.HasFlag(MouseButtons.Left))
            {
                // MOUSEPOS is only refreshed while hovering with no capture, and MouseDown
                // hit-tests this last hover position rather than the click point.
                MOUSEPOS = ParentForm.PointToClient(mousePosition);
                handled = true;
                Cursor outCursor = ParentForm.Cursor;
                if (R1.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNWSE;
                }
                else if (R2.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNS;
                }
                else if (R3.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNESW;
                }
                else if (R4.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeWE;
                }
                else if (R6.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeWE;
                }
                else if (R7.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNESW;
                }
                else if (R8.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNS;
                }
                else if (R9.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.SizeNWSE;
                }
                else if (R5.Contains(MOUSEPOS))
                {
                    outCursor = Cursors.Default;
                }
                else
                {
                    // Outside every zone the cursor is left alone and false lets the caller handle
                    // the move.
                    handled = false;
                }
                // A maximized window is neither resized nor moved, so it keeps its current cursor
                // instead of showing resize arrows.
                if (ParentForm.WindowState == FormWindowState.Maximized)
                {
                    outCursor = ParentForm.Cursor;
                }
                if (handled)
                {
                    ParentForm.Cursor = outCursor;
                }
            }
            return handled;
        }

        public bool MouseDown(MouseEventArgs e, Point mousePosition)
        {
            bool handled = false;
            switch (e.Button)
            {
                // Only the left button is handled; any other button returns false and does not
                // take capture.
                case MouseButtons.Left:
                    bool isDoubleClick = false;
                    if (!doubleClickInProgress)
                    {
                        lastMouseDown.Restart();
                        lastClickLoc = mousePosition;
                        doubleClickInProgress = true;
                    }
                    else
                    {
                        if (lastMouseDown.ElapsedMilliseconds <= SystemInformation.DoubleClickTime)
                        {
                            // The tolerance is half the system double-click size on each side,
                            // giving a box centred on the first click. A 4x4 size allows 2 pixels
                            // either way.
                            if (Math.Abs(mousePosition.X - lastClickLoc.X) <= SystemInformation.DoubleClickSize.Width / 2)
                            {
                                if (Math.Abs(mousePosition.Y - lastClickLoc.Y) <= SystemInformation.DoubleClickSize.Height / 2)
                                {
                                    isDoubleClick = true;
                                    // Clearing the flag makes a third click start a new pair
                                    // instead of making a second double-click.
                                    doubleClickInProgress = false;
                                }
                            }
                        }
                        if (!isDoubleClick)
                        {
                            // A second click that is too late or too far away becomes the first
                            // click of a new pair.
                            lastClickLoc = mousePosition;
                            lastMouseDown.Restart();
                        }
                    }

                    // Reset resize and move flags
                    ISMOVING = ISRESIZING = ISRESIZINGTOPLEFT = ISRESIZINGTOP = ISRESIZINGTOPRIGHT = ISRESIZINGLEFT = ISRESIZINGRIGHT = ISRESIZINGBOTTOMLEFT = ISRESIZINGBOTTOM = ISRESIZINGBOTTOMRIGHT = false;

                    // Title Bar
                    if (R5.Contains(MOUSEPOS))
                    {
                        handled = true;
                        if (isDoubleClick)
                        {
                            MaximizeRestore();
                        }
                        else
                        {
                            if (ParentForm.WindowState != FormWindowState.Maximized)
                            {
                                ISMOVING = true;
                                MOUSEPOS = ParentForm.PointToClient(mousePosition);
                            }
                        }
                    }
                    else
                    {
                        if (ParentForm.WindowState != FormWindowState.Maximized)
                        {
                            // Resize Border (TL)
                            if (R1.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGTOPLEFT = true;
                            }
                            // Resize Border (T)
                            else if (R2.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGTOP = true;
                            }
                            // Resize Border (TR)
                            else if (R3.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGTOPRIGHT = true;
                            }
                            // Resize Border (L)
                            else if (R4.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGLEFT = true;
                            }
                            // Resize Border (R)
                            else if (R6.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGRIGHT = true;
                            }
                            // Resize Border (BL)
                            else if (R7.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGBOTTOMLEFT = true;
                            }
                            // Resize Border (B)
                            else if (R8.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGBOTTOM = true;
                            }
                            // Resize Border (BR)
                            else if (R9.Contains(MOUSEPOS))
                            {
                                handled = ISRESIZING = ISRESIZINGBOTTOMRIGHT = true;
                            }
                        }
                    }
                    if (ISRESIZING)
                    {
                        RESIZESTART = mousePosition;
                    }
                    break;
            }
            if (handled)
            {
                // Capture keeps move events coming when the cursor leaves the form during a drag,
                // and MouseMove switches to drag mode based on it.
                ParentForm.Capture = true;
            }
            return handled;
        }

        public void MaximizeRestore()
        {
            if (!isMaximized)
            {
                isMaximized = true;
                isFullscreened = false;
                // Maximizing while Sizable limits the window to the work area, leaving the taskbar
                // visible; switching back to None afterwards keeps that size.
                ParentForm.FormBorderStyle = FormBorderStyle.Sizable;
                ParentForm.WindowState = FormWindowState.Maximized;
                ParentForm.FormBorderStyle = FormBorderStyle.None;
            }
            else
            {
                isMaximized = false;
                isFullscreened = false;
                ParentForm.WindowState = FormWindowState.Normal;
            }
        }

        public void FullscreenToggle()
        {
            if (!isFullscreened)
            {
                isFullscreened = true;
                // Maximizing while borderless, without the Sizable step, fills the whole screen.
                ParentForm.WindowState = FormWindowState.Maximized;
            }
            else
            {
                isFullscreened = false;
                // isMaximized is flipped first so that MaximizeRestore toggles back to the state
                // that was in place before fullscreen: maximized again if it was maximized, normal
                // otherwise.
                isMaximized = !isMaximized;
                MaximizeRestore();
            }
        }
    }
}
