/*
 * Displays raw 8-bit pixel data on a panel through an indexed bitmap whose size follows the panel
 * and whose 256 colors start as gray levels. Each resize replaces the bitmap and copies the
 * palette into it; SetImage fills it from a byte array and paints it immediately, and OnPaint
 * repaints it later. One lock object guards the bitmap across resize, fill, paint, palette update
 * and disposal.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galdetix.Controls
{
    public class GrayImagePanel: Panel
    {
        private readonly object thisLock;
        private readonly Color[] palette;

        private Bitmap? image;

        /// <summary>
        /// Adds a byte offset to a pointer with the integer type that matches the process's pointer
        /// size; neither 4 nor 8 bytes throws.
        /// </summary>
        private static IntPtr Add(IntPtr ptr, int offset)
        {
            if(IntPtr.Size == 4)
            {
                return (IntPtr)(ptr.ToInt32() + offset);
            }
            if(IntPtr.Size == 8)
            {
                return (IntPtr)(ptr.ToInt64() + offset);
            }
            throw new NotImplementedException();
        }
        public GrayImagePanel()
        {
            //なぜか描画が汚い。親であるMainFormもダブルバファリングにしたら、綺麗に描かれた。
            DoubleBuffered = true;

            thisLock = new object();

            palette = new Color[256];
            for(int i = 0; i < palette.Length; ++i)
            {
                palette[i] = Color.FromArgb(i, i, i);
            }

            // Called only once the lock and palette exist, since OnSizeChanged needs both to build
            // and color the first bitmap.
            OnSizeChanged(EventArgs.Empty);

            //ハンドルを作成
            CreateHandle();
        }
        /// <summary>
        /// index is a byte, so it can never exceed the palette's last entry, 255. The new color
        /// reaches only the existing bitmap's palette and appears the next time that bitmap is
        /// drawn.
        /// </summary>
        public void SetColor(byte index, Color color)
        {
            //更新する
            palette[index] = color;

            //同期再描画
            lock(thisLock)
            {
                updatePalette(image);
            }
        }
        /// <summary>
        /// Copies nothing if the panel is disposed, has no bitmap, or length is not Width x Height,
        /// e.g. 40000 for a 200x200 panel; startIndex marks where the first row begins in buffer.
        /// </summary>
        public void SetImage(byte[] buffer, int startIndex, int length)
        {
            //クローズ中なら何もしない
            //非同期操作は、その処理中に他の処理で破棄されると安全にアクセスできない。
            lock(thisLock)
            {
                if(IsDisposed)
                {
                    return;
                }

                //パネルが配置されていなければ、何もしない
                if(image == null)
                {
                    return;
                }

                //バッファがなければ、何もしない
                //バッファとパネルの大きさが異なるなら何もしない(要注意)
                if(buffer == null || length != image.Width * image.Height)
                {
                    return;
                }

                //同期描画
                BitmapData data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.WriteOnly, image.PixelFormat);
                try
                {
                    // Source rows sit Width bytes apart but bitmap rows sit stride bytes apart;
                    // with Width 30 the stride is 32, so row 3 goes from startIndex + 90 to Scan0
                    // + 96.
                    int stride = data.Stride > 0 ? data.Stride : -data.Stride;
                    for(int i = 0; i < image.Height; ++i)
                    {
                        Marshal.Copy(buffer, startIndex + image.Width * i, Add(data.Scan0, stride * i), image.Width);
                    }
                }
                finally
                {
                    image.UnlockBits(data);
                }
                using(Graphics g = CreateGraphics())
                {
                    g.DrawImageUnscaled(image, Point.Empty);
                }
            }
        }
        public void SetImage(byte[] buffer)
        {
            SetImage(buffer, 0, buffer != null ? buffer.Length : 0);
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            // The base handler runs first, so SizeChanged subscribers run before the bitmap is
            // rebuilt.
            base.OnSizeChanged(e);

            lock(thisLock)
            {
                //ビットマップを再生成
                image?.Dispose();
                // Rebuilt on every resize so its size always matches the expected SetImage length.
                // The new bitmap needs the palette reapplied. An empty panel has no bitmap.
                image = Width > 0 && Height > 0 ? new Bitmap(Width, Height, PixelFormat.Format8bppIndexed) : null;

                //パレットを更新
                updatePalette(image);
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            lock(thisLock)
            {
                //クローズ中なら何もしない
                //非同期操作は、その処理中に他の処理で破棄されると安全にアクセスできない。
                if(IsDisposed)
                {
                    return;
                }

                //パネルが配置されていなければ、何もしない
                if(image == null)
                {
                    return;
                }

                // Unscaled at the origin; base.OnPaint is not called, so Paint event subscribers
                // are not raised.
                e.Graphics.DrawImageUnscaled(image, Point.Empty);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                lock(thisLock)
                {
                    image?.Dispose();
                    image = null;
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Edits a copy of the bitmap's palette and assigns it back, since changes to that copy
        /// have no effect until the assignment.
        /// </summary>
        private void updatePalette(Bitmap? image)
        {
            if(image == null)
            {
                return;
            }
            ColorPalette stock = image.Palette;
            for(int i = 0; i < stock.Entries.Length; ++i)
            {
                stock.Entries[i] = palette[i];
            }
            image.Palette = stock;
        }
    }
}
