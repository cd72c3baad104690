/*
 * Draws one or two byte-valued series as filled area charts over horizontal grid lines, using an
 * 8-bit indexed bitmap whose pixel values are flag combinations rather than colours. OnSizeChanged
 * creates the bitmap with one column per panel pixel and 255 rows. updatePalette maps each of the
 * eight flag combinations to a blended colour. SetChart fills the pixels and draws the bitmap
 * straight away, and OnPaint redraws the last bitmap. One lock keeps the bitmap from being
 * replaced, disposed or drawn while another of these paths is using it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galdetix.Controls
{
	public class ChartPanel : Panel
	{
		/// <summary>
		/// Flags are bit positions in the pixel byte; updatePalette assigns colours to every
		/// combination of them.
		/// </summary>
		private const byte BackGroundColorFlag = 0;
		/// <summary>
		/// Each series has its own bit, so a pixel covered by both series has value 3 and the
		/// palette shows a blend of their colours.
		/// </summary>
		private const byte Chart0ColorFlag = 1 << 0;
		private const byte Chart1ColorFlag = 1 << 1;
		/// <summary>
		/// The grid bit is 4, so pixel values 4 to 7 are grid rows, with or without series under
		/// them.
		/// </summary>
		private const byte GridColorFlag = 1 << 2;
		/// <summary>
		/// Guards replacement, pixel writes and drawing of the chart bitmap.
		/// </summary>
		private readonly object thisLock;
		private Bitmap chart;
		private Color backgroundColor;
		private Color chart0Color;
		private Color chart1Color;
		private Color gridColor;

		public Color BackgroundColor
		{
			set
			{
				this.backgroundColor = value;
				// Each colour setter rebuilds all eight palette entries, since one colour feeds
				// several blended entries; with no bitmap the value is only stored.
				this.updatePalette();
			}

			get { return this.backgroundColor; }
		}

		public Color Chart0Color
		{
			set
			{
				this.chart0Color = value;
				this.updatePalette();
			}

			get { return this.chart0Color; }
		}

		public Color Chart1Color
		{
			set
			{
				this.chart1Color = value;
				this.updatePalette();
			}

			get { return this.chart1Color; }
		}

		public Color GridColor
		{
			set
			{
				this.gridColor = value;
				this.updatePalette();
			}

			get { return this.gridColor; }
		}

		/// <summary>
		/// updatePalette returns early here because no bitmap exists yet; colours reach the palette
		/// once OnSizeChanged creates the bitmap.
		/// </summary>
		public ChartPanel()
		{
			this.DoubleBuffered = true;
			this.backgroundColor = Color.White;
			this.chart0Color = Color.Red;
			this.chart1Color = Color.Blue;
			this.gridColor = Color.Gray;
			this.updatePalette();
			this.chart = null;
			this.BackColor = Color.Black;

			this.thisLock = new object();
			// CreateGraphics in SetChart needs a window handle, so the handle is created here.
			this.CreateHandle();
		}

		public void SetChart(byte[] chart0, int chart0StartIndex)
		{
			// Returns without drawing when there is no bitmap or the array holds fewer than Width
			// samples from the start index; e.g. width 300 and start 50 need at least 350 bytes.
			if (this.chart == null || chart0 == null || chart0.Length < chart0StartIndex + this.chart.Width)
			{
				return;
			}

			lock (this.thisLock)
			{
				// This is checked again under the lock because Dispose or a resize on another
				// thread may have replaced or widened the bitmap after the first check.
				if (this.chart == null || chart0.Length < chart0StartIndex + this.chart.Width)
				{
					return;
				}

				int width = this.chart.Width;
				BitmapData bitmapData = this.chart.LockBits(new Rectangle(Point.Empty, this.chart.Size), ImageLockMode.WriteOnly, this.chart.PixelFormat);

				// Only a positive stride, with rows running top-down from Scan0, is filled;
				// otherwise the bitmap is unlocked unchanged.
				if (0 < bitmapData.Stride)
				{
					int stride = bitmapData.Stride;
					// The buffer spans whole strides, padding included, so one Marshal.Copy writes
					// the full image.
					byte[] buffer = new byte[stride * this.chart.Height];
					for (int y = 0; y < this.chart.Height; y++)
					{
						// y counts from the bottom: y = 0 lands in the last bitmap row, so higher
						// samples reach further up.
						int pos = (this.chart.Height - 1 - y) * stride;
						// Grid lines fall at y = 0, 32, ... 224, which is eight lines across the
						// 255 rows.
						byte overlay = (y % 32 == 0) ? GridColorFlag : (byte)0;
						for (int x = 0; x < width; x++)
						{
							// A pixel is filled for every row below its sample value: a sample of
							// 0 fills nothing, 100 fills rows 0 to 99, and 255 fills all 255 rows.
							buffer[pos + x] = (byte)(overlay | ((chart0[chart0StartIndex + x] > y) ? Chart0ColorFlag : 0));
						}
					}

					Marshal.Copy(buffer, 0, bitmapData.Scan0, buffer.Length);
				}

				this.chart.UnlockBits(bitmapData);

				// Draws directly to the panel, stretching the 255-row bitmap over the client area,
				// without waiting for a paint message.
				using (Graphics g = this.CreateGraphics())
				{
					g.DrawImage(this.chart, this.ClientRectangle, new Rectangle(Point.Empty, this.chart.Size), GraphicsUnit.Pixel);
				}
			}
		}

		public void SetChart(byte[] chart0, int chart0StartIndex, byte[] chart1, int chart1StartIndex)
		{
			if (this.chart == null || chart0 == null || chart1 == null ||
				chart0.Length < chart0StartIndex + this.chart.Width ||
				chart1.Length < chart1StartIndex + this.chart.Width)
			{
				return;
			}

			lock (this.thisLock)
			{
				if (this.chart == null ||
					chart0.Length < chart0StartIndex + this.chart.Width ||
					chart1.Length < chart1StartIndex + this.chart.Width)
				{
					return;
				}

				int width = this.chart.Width;
				BitmapData bitmapData = this.chart.LockBits(new Rectangle(Point.Empty, this.chart.Size), ImageLockMode.WriteOnly, this.chart.PixelFormat);

				if (0 < bitmapData.Stride)
				{
					int stride = bitmapData.Stride;
					byte[] buffer = new byte[stride * this.chart.Height];
					for (int y = 0; y < this.chart.Height; y++)
					{
						int pos = (this.chart.Height - 1 - y) * stride;
						byte overlay = (y % 32 == 0) ? GridColorFlag : (byte)0;
						for (int x = 0; x < width; x++)
						{
							// Both series share each pixel byte; e.g. a grid row covered by both
							// gets 4 | 1 | 2 = 7.
							buffer[pos + x] = (byte)(overlay
								| ((chart0[chart0StartIndex + x] > y) ? Chart0ColorFlag : 0)
								| ((chart1[chart1StartIndex + x] > y) ? Chart1ColorFlag : 0));
						}
					}

					Marshal.Copy(buffer, 0, bitmapData.Scan0, buffer.Length);
				}

				this.chart.UnlockBits(bitmapData);

				using (Graphics g = this.CreateGraphics())
				{
					g.DrawImage(this.chart, this.ClientRectangle, new Rectangle(Point.Empty, this.chart.Size), GraphicsUnit.Pixel);
				}
			}
		}

		/// <summary>
		/// These overloads read both arrays from index 0.
		/// </summary>
		public void SetChart(byte[] chart0)
		{
			this.SetChart(chart0, 0);
		}

		public void SetChart(byte[] chart0, byte[] chart1)
		{
			this.SetChart(chart0, 0, chart1, 0);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			lock (this.thisLock)
			{
				if (this.chart != null)
				{
					// Uses the same stretch as SetChart, so a repaint shows the last chart that
					// was set.
					e.Graphics.DrawImage(this.chart, this.ClientRectangle, 0, 0, this.chart.Width, this.chart.Height, GraphicsUnit.Pixel);
				}
				else
				{
					// With no bitmap, at zero width or after Dispose, the panel is only cleared.
					e.Graphics.Clear(this.backgroundColor);
				}
			}
		}

		/// <summary>
		/// The bitmap stays 255 rows high whatever the panel height; only the width follows the
		/// panel, one sample per column. A panel of zero width has no bitmap.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			lock (this.thisLock)
			{
				if (this.chart != null)
				{
					// The new bitmap starts with every pixel at index 0, which the palette maps to
					// the background colour, until the next SetChart.
					this.chart.Dispose();
				}

				this.chart = this.Width > 0 ? new Bitmap(this.Width, 255, PixelFormat.Format8bppIndexed) : null;
				// The new bitmap needs its own palette, so colours set before any bitmap existed
				// take effect here.
				this.updatePalette();
			}

			base.OnSizeChanged(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this.thisLock)
				{
					if (this.chart != null)
					{
						this.chart.Dispose();
						this.chart = null;
					}
				}
			}

			base.Dispose(disposing);
		}

		private void updatePalette()
		{
			if (this.chart == null)
			{
				return;
			}

			// Palette returns a copy, so the entries are edited on it and the copy is assigned
			// back at the end.
			ColorPalette palette = this.chart.Palette;

			// Weights for bits 0, 1 and 2 in that order: each series counts twice as much as the
			// grid.
			KeyValuePair<Color, byte>[] colorPalette = new KeyValuePair<Color, byte>[] {
					new KeyValuePair<Color, byte>(this.chart0Color, 128),
					new KeyValuePair<Color, byte>(this.chart1Color, 128),
					new KeyValuePair<Color, byte>(this.gridColor, 64),
				};

			// Index i is the pixel value, and bit j of i selects colorPalette[j].
			for (int i = 0; i < 8; i++)
			{
				int sR, sG, sB, sA;
				sR = sG = sB = sA = 0;

				for (int j = 0; j < colorPalette.Length; j++)
				{
					if ((i >> j & 1) == 0)
					{
						continue;
					}

					sR += colorPalette[j].Key.R * colorPalette[j].Value;
					sG += colorPalette[j].Key.G * colorPalette[j].Value;
					sB += colorPalette[j].Key.B * colorPalette[j].Value;
					sA += colorPalette[j].Value;
				}

				if (sA == 0)
				{
					// Index 0 has no flags and shows the background colour unblended.
					palette.Entries[i] = this.backgroundColor;
				}
				else
				{
					// Weighted average of the selected colours; e.g. index 5 (chart0 and grid)
					// with red and gray (128,128,128) gives R = (255·128 + 128·64)/192 = 212 and G
					// = B = 128·64/192 = 42.
					palette.Entries[i] = Color.FromArgb(sR / sA, sG / sA, sB / sA);
				}
			}

			this.chart.Palette = palette;
		}
	}
}
