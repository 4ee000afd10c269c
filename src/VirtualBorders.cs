/*
 * Gives a borderless WinForms form window dragging, edge and corner resizing, and title-bar
 * double-click maximize by hit-testing mouse positions against nine rectangles held in client
 * coordinates. Paint rebuilds those rectangles from the client area. MouseMove sets the resize
 * cursor while hovering and, once the form holds mouse capture, moves or resizes it. MouseDown
 * decides from the last hovered position whether a left press starts a move, a resize or a
 * maximize toggle, then takes capture. The caller forwards the form's mouse events with a screen
 * mouse position and uses the bool results to know whether an event was consumed, while
 * MaximizeRestore and FullscreenToggle keep their own flags for the mode the form was put in.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace MindTexPro
{
    class VirtualBorders
    {
        /// <summary>
        /// The form whose Bounds, Location, Cursor, WindowState and Capture this class reads and
        /// writes; it is set only in the constructor.
        /// </summary>
        Form ParentForm = null;
        /// <summary>
        /// Side length of each square corner zone and thickness of the four edge zones, in client
        /// pixels; TopBorderThickness is the title bar height below the top edge.
        /// </summary>
        int ResizeBorderThickness = 10;
        int TopBorderThickness = 30;
        /// <summary>
        /// Reread at the start of every MouseMove and used as the base to which each per-event
        /// resize delta is applied.
        /// </summary>
        Rectangle formBounds = new Rectangle();
        Rectangle topLeftCorner = new Rectangle();
        Rectangle topEdge = new Rectangle();
        Rectangle topRightCorner = new Rectangle();
        Rectangle leftEdge = new Rectangle();
        Rectangle titleBar = new Rectangle();
        Rectangle rightEdge = new Rectangle();
        Rectangle bottomLeftCorner = new Rectangle();
        Rectangle bottomEdge = new Rectangle();
        Rectangle bottomRightCorner = new Rectangle();
        /// <summary>
        /// resizeDestination is the current cursor in screen coordinates and resizeStart the cursor
        /// at the previous resize step; clientMousePos is the hover or grab point in client
        /// coordinates.
        /// </summary>
        Point resizeDestination = new Point();
        Point resizeStart = new Point();
        Point clientMousePos = new Point();
        /// <summary>
        /// MouseDown clears all of these drag flags on each left press and then sets at most
        /// isMoving, or isResizing with one direction flag, so MouseMove's else-if chain sees a
        /// single mode.
        /// </summary>
        bool isMoving = false;
        bool isResizing;
        bool isResizingTopLeft;
        bool isResizingTop;
        bool isResizingTopRight;
        bool isResizingRight;
        bool isResizingLeft;
        bool isResizingBottomRight;
        bool isResizingBottom;
        bool isResizingBottomLeft;
        /// <summary>
        /// Set only by MaximizeRestore and FullscreenToggle, never read back from WindowState, so a
        /// state change made by other code leaves them as they were.
        /// </summary>
        bool isMaximized;
        bool isFullscreened;
        /// <summary>
        /// True after a first left press while a second is awaited; the stopwatch and lastClickLoc
        /// hold that first press's time and screen point.
        /// </summary>
        bool doubleClickInProgress = false;
        public bool IsMaximized { get { return isMaximized; } }
        public bool IsFullscreened { get { return isFullscreened; } }


        Stopwatch lastMouseDown = new Stopwatch();
        Point lastClickLoc = new Point(0, 0);

        /// <summary>
        /// Only stores settings and hooks no form events, so the caller must forward mouse events
        /// and call Paint itself.
        /// </summary>
        public VirtualBorders(Form parentForm, int resizeBorderThickness = 10, int topBorderThickness = 30)
        {
            ParentForm = parentForm;
            ResizeBorderThickness = resizeBorderThickness;
            TopBorderThickness = topBorderThickness;
        }
        /// <summary>
        /// Rebuilds the nine hit zones from the current client area, so it has to run after every
        /// size change; until the first call all zones are empty and nothing is hit. With an
        /// 800x600 client area and thickness 10: topLeftCorner is 0,0 10x10, topEdge is 10,0
        /// 780x10, topRightCorner is 790,0, leftEdge is 0,10 10x580, titleBar is 10,10 780x30,
        /// rightEdge is 790,10 10x580, bottomLeftCorner is 0,590, bottomEdge is 10,590 and
        /// bottomRightCorner is 790,590.
        /// </summary>
        public void Paint()
        {
            // Virtual Borders
            Rectangle client = ParentForm.ClientRectangle;
            topLeftCorner = new Rectangle(new Point(client.X, client.Y), new Size(ResizeBorderThickness, ResizeBorderThickness));
            topEdge = new Rectangle(new Point(client.X + topLeftCorner.Width, client.Y), new Size(client.Width - (topLeftCorner.Width * 2), topLeftCorner.Height));
            topRightCorner = new Rectangle(new Point(client.X + topLeftCorner.Width + topEdge.Width, client.Y), new Size(ResizeBorderThickness, ResizeBorderThickness));

            leftEdge = new Rectangle(new Point(client.X, client.Y + topLeftCorner.Height), new Size(topLeftCorner.Width, client.Height - (topLeftCorner.Width * 2)));
            // The title bar sits inside the border ring, below topEdge and between leftEdge and
            // rightEdge, so it never overlaps a resize zone.
            titleBar = new Rectangle(new Point(client.X + leftEdge.Width, client.Y + topLeftCorner.Height), new Size(topEdge.Width, TopBorderThickness)); // Title Bar
            rightEdge = new Rectangle(new Point(client.X + leftEdge.Width + titleBar.Width, client.Y + topLeftCorner.Height), new Size(topRightCorner.Width, leftEdge.Height));

            // The bottom row starts at the thickness plus leftEdge's height, which is the client
            // height minus the thickness: 590 for a 600-high client with thickness 10.
            bottomLeftCorner = new Rectangle(new Point(client.X, client.Y + topLeftCorner.Height + leftEdge.Height), new Size(ResizeBorderThickness, ResizeBorderThickness));
            bottomEdge = new Rectangle(new Point(client.X + bottomLeftCorner.Width, client.Y + topLeftCorner.Height + leftEdge.Height), new Size(client.Width - (bottomLeftCorner.Width * 2), bottomLeftCorner.Height));
            bottomRightCorner = new Rectangle(new Point(client.X + bottomLeftCorner.Width + bottomEdge.Width, client.Y + topLeftCorner.Height + leftEdge.Height), new Size(ResizeBorderThickness, ResizeBorderThickness));
        }

        public bool MouseMove(MouseEventArgs e, Point mousePosition)
        {
            bool handled = false;
            // Converting the event point to screen coordinates keeps the reference fixed while the
            // form itself moves under the cursor.
            resizeDestination = ParentForm.PointToScreen(new Point(e.X, e.Y));
            formBounds = ParentForm.Bounds;
            // MouseDown takes capture when a press starts a move or resize; if capture is held
            // with neither flag set, nothing changes and false is returned.
            if (ParentForm.Capture)
            {
                if (isMoving)
                {
                    handled = true;
                    // clientMousePos holds the grab point in client coordinates, so subtracting it keeps
                    // that point under the cursor. This relies on the client origin matching the
                    // window origin, which holds for a borderless form.
                    ParentForm.Location = new Point(mousePosition.X - clientMousePos.X, mousePosition.Y - clientMousePos.Y);
                }
                else if (isResizing)
                {
                    handled = true;
                    // Dragging the top-left corner from 200,150 to 195,148 gives a delta of -5,-2,
                    // so the form moves 5 left and 2 up and grows 5 wider and 2 taller, keeping
                    // its bottom-right corner in place.
                    Point delta = new Point(resizeDestination.X - resizeStart.X, resizeDestination.Y - resizeStart.Y);
                    if (isResizingTopLeft)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X + delta.X, formBounds.Y + delta.Y, formBounds.Width - delta.X, formBounds.Height - delta.Y);
                    }
                    else if (isResizingTop)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X, formBounds.Y + delta.Y, formBounds.Width, formBounds.Height - delta.Y);
                    }
                    else if (isResizingTopRight)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X, formBounds.Y + delta.Y, formBounds.Width + delta.X, formBounds.Height - delta.Y);
                    }
                    else if (isResizingLeft)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X + delta.X, formBounds.Y, formBounds.Width - delta.X, formBounds.Height);
                    }
                    else if (isResizingRight)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X, formBounds.Y, formBounds.Width + delta.X, formBounds.Height);
                    }
                    else if (isResizingBottomLeft)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X + delta.X, formBounds.Y, formBounds.Width - delta.X, formBounds.Height + delta.Y);
                    }
                    else if (isResizingBottom)
                    {
                        ParentForm.Bounds = new Rectangle(formBounds.X, formBounds.Y, formBounds.Width, formBounds.Height + delta.Y);
                    }
                    else if (isResizingBottomRight)
                    {
                        // Right and bottom drags only add to width or height, so the form's
                        // location stays where it is.
                        ParentForm.Bounds = new Rectangle(formBounds.X, formBounds.Y, formBounds.Width + delta.X, formBounds.Height + delta.Y);
                    }
                    // formBounds is reread from the form on each move, so the delta has to be per event;
                    // otherwise the total drag would be applied again every time. A start of 100
                    // and a move to 105 widens by 5, and 105 becomes the next start.
                    resizeStart = resizeDestination;
                }
            }
            else if (!e.Button.HasFlag(MouseButtons.Left))
            {
                // clientMousePos is only refreshed while hovering with no capture, and MouseDown
                // hit-tests this last hover position rather than the click point.
                clientMousePos = ParentForm.PointToClient(mousePosition);
                handled = true;
                // Starts from the current cursor so that a maximized form keeps the cursor it
                // already has.
                Cursor outCursor = ParentForm.Cursor;
                if (topLeftCorner.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNWSE;
                }
                else if (topEdge.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNS;
                }
                else if (topRightCorner.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNESW;
                }
                else if (leftEdge.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeWE;
                }
                else if (rightEdge.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeWE;
                }
                else if (bottomLeftCorner.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNESW;
                }
                else if (bottomEdge.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNS;
                }
                else if (bottomRightCorner.Contains(clientMousePos))
                {
                    outCursor = Cursors.SizeNWSE;
                }
                else if (titleBar.Contains(clientMousePos))
                {
                    outCursor = Cursors.Default;
                }
                else
                {
                    // Outside every zone the event is left to the caller and the cursor is not
                    // touched.
                    handled = false;
                }
                // While maximized a hit is still reported as handled but the cursor stays as it
                // was, since MouseDown starts no resize in that state.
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

        /// <summary>
        /// Only left presses are handled; any other button returns false and takes no capture.
        /// </summary>
        public bool MouseDown(MouseEventArgs e, Point mousePosition)
        {
            bool handled = false;
            switch (e.Button)
            {
                case MouseButtons.Left:
                    bool isDoubleClick = false;
                    // A first press records its time and screen point; a later press counts as the
                    // second click only if it comes within the system double-click time and lies
                    // within half the double-click size on each axis, for example within 2 pixels
                    // per axis when that size is 4 by 4.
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
                            if (Math.Abs(mousePosition.X - lastClickLoc.X) <= SystemInformation.DoubleClickSize.Width / 2)
                            {
                                if (Math.Abs(mousePosition.Y - lastClickLoc.Y) <= SystemInformation.DoubleClickSize.Height / 2)
                                {
                                    isDoubleClick = true;
                                    doubleClickInProgress = false;
                                }
                            }
                        }
                        // A press that fails the test becomes the new first press and the flag
                        // stays set, so a slow or distant second press can still pair with a quick
                        // third one.
                        if (!isDoubleClick)
                        {
                            lastClickLoc = mousePosition;
                            lastMouseDown.Restart();
                        }
                    }

                    // Reset resize and move flags
                    isMoving = isResizing = isResizingTopLeft = isResizingTop = isResizingTopRight = isResizingLeft = isResizingRight = isResizingBottomLeft = isResizingBottom = isResizingBottomRight = false;

                    // Title Bar
                    if (titleBar.Contains(clientMousePos))
                    {
                        // A double-click toggles maximize; a single press begins a move only when
                        // the form is not maximized, and either way the press counts as handled
                        // and capture is taken.
                        handled = true;
                        if (isDoubleClick)
                        {
                            MaximizeRestore();
                        }
                        else
                        {
                            if (ParentForm.WindowState != FormWindowState.Maximized)
                            {
                                isMoving = true;
                                // The grab point is recomputed from the actual press point, and
                                // MouseMove subtracts it from the cursor to place the form.
                                clientMousePos = ParentForm.PointToClient(mousePosition);
                            }
                        }
                    }
                    else
                    {
                        // A maximized form is never resized from its borders; such a press is not
                        // handled and takes no capture.
                        if (ParentForm.WindowState != FormWindowState.Maximized)
                        {
                            // Resize Border (TL)
                            if (topLeftCorner.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingTopLeft = true;
                            }
                            // Resize Border (T)
                            else if (topEdge.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingTop = true;
                            }
                            // Resize Border (TR)
                            else if (topRightCorner.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingTopRight = true;
                            }
                            // Resize Border (L)
                            else if (leftEdge.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingLeft = true;
                            }
                            // Resize Border (R)
                            else if (rightEdge.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingRight = true;
                            }
                            // Resize Border (BL)
                            else if (bottomLeftCorner.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingBottomLeft = true;
                            }
                            // Resize Border (B)
                            else if (bottomEdge.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingBottom = true;
                            }
                            // Resize Border (BR)
                            else if (bottomRightCorner.Contains(clientMousePos))
                            {
                                handled = isResizing = isResizingBottomRight = true;
                            }
                        }
                    }
                    if (isResizing)
                    {
                        // Seeds the first delta with the press point in screen coordinates;
                        // MouseMove moves it forward after each step.
                        resizeStart = mousePosition;
                    }
                    break;
            }
            if (handled)
            {
                // Capture keeps mouse events coming to the form when the cursor leaves it, and
                // MouseMove uses it to enter its move and resize branch.
                ParentForm.Capture = true;
            }
            return handled;
        }

        /// <summary>
        /// Toggles on isMaximized rather than WindowState, and clears isFullscreened in both
        /// directions.
        /// </summary>
        public void MaximizeRestore()
        {
            if (!isMaximized)
            {
                isMaximized = true;
                isFullscreened = false;
                // Maximizing while the style is Sizable lets the system size the window to the
                // working area, leaving the taskbar visible; setting None afterwards removes the
                // frame again.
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

        /// <summary>
        /// Entering fullscreen maximizes with the border style left unchanged, without the Sizable
        /// switch MaximizeRestore uses, and leaves isMaximized as it was.
        /// </summary>
        public void FullscreenToggle()
        {
            if (!isFullscreened)
            {
                isFullscreened = true;
                ParentForm.WindowState = FormWindowState.Maximized;
            }
            else
            {
                isFullscreened = false;
                // Flipping isMaximized first makes MaximizeRestore take the opposite branch and
                // return to the state before fullscreen: false becomes true and the form is
                // restored to Normal, while true becomes false and the form is maximized again.
                isMaximized = !isMaximized;
                MaximizeRestore();
            }
        }
    }
}
