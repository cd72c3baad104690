/*
 * Keeps a transparent bitmap the size of the control as a drawing layer. Drawing calls from
 * ImagePanelBase reach OnGraphicOperate, which paints into the bitmap under imageLock and then
 * invalidates, so OnPaint later copies the dirty area to the screen. Resize replaces the bitmap,
 * discarding what was drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace Galdetix.Controls
{
    public class ImageMask : ImagePanelBase
    {
        private Bitmap? image;
        private readonly object imageLock;

        /// <summary>
        /// The bitmap is created here only if the control already has a size; otherwise it waits
        /// for the first non-empty resize.
        /// </summary>
        public ImageMask()
        {
            base.BackColor = Color.Transparent;
            if(Width > 0 && Height > 0)
            {
                image = new Bitmap(Width, Height);
            }
            imageLock = new object();
            DoubleBuffered = true;
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            Monitor.Enter(imageLock);
            try
            {
                // A fresh bitmap starts fully transparent, so every resize discards earlier
                // drawing. A zero width or height keeps the old bitmap, as no bitmap has that size.
                if(Width > 0 && Height > 0)
                {
                    if(image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                    image = new Bitmap(Width, Height);
                    using(Graphics g = CreateGraphics())
                    {
                        g.Clear(BackColor);
                    }
                }
            }
            finally
            {
                Monitor.Exit(imageLock);
            }
            base.OnSizeChanged(e);
        }
        /// <summary>
        /// Takes imageLock so a bitmap replaced or disposed by a resize or Dispose is never drawn
        /// mid-change.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Monitor.Enter(imageLock);
            try
            {
                // Copies only the invalidated region from the same region of the bitmap.
                e.Graphics.DrawImage(image, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);
            }
            finally
            {
                Monitor.Exit(imageLock);
            }
        }
        /// <summary>
        /// The bitmap is freed whether or not disposing is true, and base.Dispose runs even if that
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Monitor.Enter(imageLock);
                try
                {
                    if(image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                }
                finally
                {
                    Monitor.Exit(imageLock);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// The Graphics over the bitmap is disposed before Invalidate, which queues a repaint
        /// rather than painting now, so several calls can be shown by one paint.
        /// </summary>
        protected sealed override void OnGraphicOperate(GraphicsHandler handler)
        {
            Monitor.Enter(imageLock);
            try
            {
                using(Graphics g = Graphics.FromImage(image!))
                {
                    handler(g);
                }
                Invalidate();
            }
            finally
            {
                Monitor.Exit(imageLock);
            }
        }
        /// <summary>
        /// A stored property separate from the control's real background, which the constructor set
        /// to transparent through base.BackColor; OnSizeChanged clears the screen with this stored
        /// value.
        /// </summary>
        public override Color BackColor { get; set; }
    }
}
