/*
 * Gives drawing panels one set of public drawing calls, each of which wraps a Graphics operation
 * in a delegate and hands it to OnGraphicOperate. Subclasses decide which surface the delegate
 * draws on and how the result reaches the screen, so the same call can paint a bitmap or an
 * off-screen buffer. Every call runs the delegate before returning.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galdetix.Controls
{
    public abstract class ImagePanelBase : Panel
    {
        /// <summary>
        /// Creates the window handle during construction, so subclasses can use CreateGraphics in
        /// their own constructors and drawing calls.
        /// </summary>
        protected ImagePanelBase()
        {
            CreateHandle();
        }
        /// <summary>
        /// Protected, so subclasses implement drawing against it while callers outside use the
        /// public wrappers below.
        /// </summary>
        protected delegate void GraphicsHandler(Graphics g);
        protected abstract void OnGraphicOperate(GraphicsHandler handler);

        public void Clear(Color color)
        {
            //ハンドルを作成していないと以下のエラーが出る。
            //BufferedGraphics object must be initialized, and the graphic object of the Control must be available.
            OnGraphicOperate(g => g.Clear(color));
        }
        public void DrawImage(Image image, Point point)
        {
            OnGraphicOperate(g => g.DrawImage(image, point));
        }
        public void DrawImageUnscaled(Image image, Point point)
        {
            OnGraphicOperate(g => g.DrawImageUnscaled(image, point));
        }
        public void DrawLine(Pen pen, Point pt1, Point pt2)
        {
            OnGraphicOperate(g => g.DrawLine(pen, pt1, pt2));
        }
        public void DrawLine(Pen pen, PointF pt1, PointF pt2)
        {
            OnGraphicOperate(g => g.DrawLine(pen, pt1, pt2));
        }
        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            OnGraphicOperate(g => g.DrawLine(pen, x1, y1, x2, y2));
        }
        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            OnGraphicOperate(g => g.DrawString(s, font, brush, x, y));
        }
        public void FillEllipse(Brush brush, float x, float y, float width, float height)
        {
            OnGraphicOperate(g => g.FillEllipse(brush, x, y, width, height));
        }
        public void FillRectangle(Brush brush, Rectangle rect)
        {
            OnGraphicOperate(g => g.FillRectangle(brush, rect));
        }
        public void FillRectangle(Brush brush, RectangleF rect)
        {
            OnGraphicOperate(g => g.FillRectangle(brush, rect));
        }
        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            OnGraphicOperate(g => g.FillRectangle(brush, x, y, width, height));
        }
        public void FillRectangle(Brush brush, int x, int y, int width, int height)
        {
            OnGraphicOperate(g => g.FillRectangle(brush, x, y, width, height));
        }
        /// <summary>
        /// A public method cannot take the protected GraphicsHandler type, so the caller's Action
        /// is wrapped in one.
        /// </summary>
        public void GraphicOperate(Action<Graphics> handler)
        {
            OnGraphicOperate(g => handler(g));
        }
    }
}
