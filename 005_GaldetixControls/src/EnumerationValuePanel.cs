/*
 * Shows a byte buffer as an 8-bit indexed bitmap the size of the panel, each byte choosing one of
 * 256 palette colors that start as a gray ramp. OnSizeChanged rebuilds the bitmap and reapplies
 * the palette, SetImage copies bytes into it row by row and draws it at once, and OnPaint redraws
 * it on repaint. These, Dispose and the bitmap update in SetColor all take thisLock, so they never
 * run on the same bitmap at the same time.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galdetix.Controls
{
    public class EnumerationValuePanel: Panel
    {
        private readonly object thisLock;
        private readonly Color[] palette;

        private Bitmap? image;

        /// <summary>
        /// Offsets a native pointer by a byte count using the integer width of the process: 32-bit
        /// or 64-bit; any other pointer size throws.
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
        public EnumerationValuePanel()
        {
            //なぜか描画が汚い。親であるMainFormもダブルバファリングにしたら、綺麗に描かれた。
            DoubleBuffered = true;

            thisLock = new object();

            palette = new Color[256];
            for(int i = 0; i < palette.Length; ++i)
            {
                palette[i] = Color.FromArgb(i, i, i);
            }

            // Builds the first bitmap. It must run after thisLock and palette are set, because
            // OnSizeChanged locks one and updatePalette reads the other.
            OnSizeChanged(EventArgs.Empty);

            //ハンドルを作成
            CreateHandle();
        }
        /// <summary>
        /// A byte index always falls inside the 256-entry palette. Only the current bitmap's
        /// palette is rewritten here; the panel is not redrawn by this call.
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
                    // Bitmap rows are padded to the stride, a multiple of 4 bytes, while buffer
                    // rows are packed at Width bytes. For a 10-pixel-wide panel, row 2 is read
                    // from startIndex + 20 and written 24 bytes past Scan0.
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
                // Draws on the control at once rather than invalidating, so the image is on screen
                // when SetImage returns.
                using(Graphics g = CreateGraphics())
                {
                    g.DrawImageUnscaled(image, Point.Empty);
                }
            }
        }
        public void SetImage(byte[] buffer)
        {
            // A null buffer gives length 0 and is ignored; otherwise the whole array must hold
            // Width x Height bytes, e.g. 5000 for a 100x50 panel.
            SetImage(buffer, 0, buffer != null ? buffer.Length : 0);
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

                e.Graphics.DrawImageUnscaled(image, Point.Empty);
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            lock(thisLock)
            {
                //ビットマップを再生成
                image?.Dispose();
                // Rebuilt on each resize to keep the size equal to the SetImage length. The new
                // bitmap needs the palette again. An empty panel has no bitmap.
                image = Width > 0 && Height > 0 ? new Bitmap(Width, Height, PixelFormat.Format8bppIndexed) : null;

                //パレットを更新
                updatePalette(image);
            }
            // Runs after the lock is released, so SizeChanged handlers see the rebuilt bitmap
            // already in place.
            base.OnSizeChanged(e);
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
        private void updatePalette(Bitmap? image)
        {
            if(image == null)
            {
                return;
            }
            // Bitmap.Palette returns a copy, so the copy's entries are edited and then assigned
            // back. An 8bpp indexed palette has 256 entries, the size of palette.
            ColorPalette stock = image.Palette;
            for(int i = 0; i < stock.Entries.Length; ++i)
            {
                stock.Entries[i] = palette[i];
            }
            image.Palette = stock;
        }
    }
}
