/*
 * Converts hue, saturation and brightness to an opaque Color: three cosine waves 120 degrees apart
 * give the hue, lower saturation mixes toward white, brightness scales, and channels are clamped
 * to 0–1.
 */
using System;
using System.Drawing;

namespace Galdetix.Controls
{
	public static class HsbColor
	{
		private static void HueToRgb(float hue, out float r, out float g, out float b)
		{
			// Each channel ranges from -0.5 to 1.5; hue 0 gives r = 1.5 and g = b = 0, which the
			// clamp turns into pure red.
			r = ((float)Math.Cos((hue - 0.0f) * Math.PI / 180.0) * 2.0f + 1.0f) / 2.0f;
			g = ((float)Math.Cos((hue - 120.0f) * Math.PI / 180.0) * 2.0f + 1.0f) / 2.0f;
			b = ((float)Math.Cos((hue - 240.0f) * Math.PI / 180.0) * 2.0f + 1.0f) / 2.0f;
		}

		public static Color Get(float hue, float saturation, float brightness)
		{
			if (hue < 0F || 360F <= hue)
			{
				throw new ArgumentException();
			}

			float r, g, b;
			HueToRgb(hue, out r, out g, out b);

			r = (r + (1.0F - r) * (1.0F - saturation)) * brightness;
			g = (g + (1.0F - g) * (1.0F - saturation)) * brightness;
			b = (b + (1.0F - b) * (1.0F - saturation)) * brightness;

			r = r < 0.0F ? 0.0F : 1.0F < r ? 1.0F : r;
			g = g < 0.0F ? 0.0F : 1.0F < g ? 1.0F : g;
			b = b < 0.0F ? 0.0F : 1.0F < b ? 1.0F : b;

			return Color.FromArgb((byte)(r * 255.0F), (byte)(g * 255.0F), (byte)(b * 255.0F));
		}
	}
}
