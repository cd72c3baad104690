/*
 * Holds an off-screen BufferedGraphics buffer the size of the control as the drawing surface.
 * Drawing calls from ImagePanelBase reach OnGraphicOperate, which draws into the buffer and copies
 * it to the screen at once; OnPaint copies the buffer again whenever the control is repainted.
 * graphicsLock keeps resize, paint, drawing and disposal from using the buffer at the same time.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace Galdetix.Controls
{
    public class ImagePaint : ImagePanelBase
    {
        private readonly object graphicsLock;
        private BufferedGraphics? memoryBufferedGraphics;
        /// <summary>
        /// The size the current buffer was allocated for, compared on each resize so an unchanged
        /// size keeps the buffer and its drawing.
        /// </summary>
        private Size graphicSize;

        public ImagePaint()
        {
            if(Width > 0 && Height > 0)
            {
                using(Graphics g = CreateGraphics())
                {
                    memoryBufferedGraphics = BufferedGraphicsManager.Current.Allocate(g, new Rectangle(Point.Empty, Size));
                    graphicSize = Size;
                }
            }
            graphicsLock = new object();
            DoubleBuffered = true;
            // The control paints only through OnPaint, which renders the buffer, with its own
            // background erase suppressed.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            UpdateStyles();
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            Monitor.Enter(graphicsLock);
            try
            {
                // Reallocates only on a real, non-empty size change. A zero width or height keeps
                // the old buffer and its content.
                if(Size != graphicSize)
                {
                    if(Width > 0 && Height > 0)
                    {
                        memoryBufferedGraphics?.Dispose();
                        memoryBufferedGraphics = null;

                        using(Graphics g = CreateGraphics())
                        {
                            memoryBufferedGraphics = BufferedGraphicsManager.Current.Allocate(g, new Rectangle(Point.Empty, Size));
                            graphicSize = Size;
                            // Clears the new buffer and the control on screen. Earlier drawing is
                            // lost with the old buffer.
                            memoryBufferedGraphics.Graphics.Clear(BackColor);
                            g.Clear(BackColor);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(graphicsLock);
            }
            base.OnSizeChanged(e);
        }
        /// <summary>
        /// Clears only the screen, not the buffer, so the next paint or drawing call shows the
        /// buffered content again.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            using(Graphics g = CreateGraphics())
            {
                g.Clear(BackColor);
            }
            base.OnBackColorChanged(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Monitor.Enter(graphicsLock);
            try
            {
                memoryBufferedGraphics!.Render(e.Graphics);
            }
            finally
            {
                Monitor.Exit(graphicsLock);
            }
        }
        /// <summary>
        /// The buffer is released whatever disposing is, and base.Dispose runs even if that release
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Monitor.Enter(graphicsLock);
                try
                {
                    memoryBufferedGraphics?.Dispose();
                    memoryBufferedGraphics = null;
                }
                finally
                {
                    Monitor.Exit(graphicsLock);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Draws into the buffer, then renders the whole buffer to a fresh Graphics of the control
        /// before releasing the lock.
        /// </summary>
        protected sealed override void OnGraphicOperate(GraphicsHandler handler)
        {
            Monitor.Enter(graphicsLock);
            try
            {
                handler(memoryBufferedGraphics!.Graphics);
                using(Graphics g = CreateGraphics())
                {
                    memoryBufferedGraphics!.Render(g);
                }
            }
            finally
            {
                Monitor.Exit(graphicsLock);
            }
        }
    }
}
