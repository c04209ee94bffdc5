/*
 * Extends ProgressBar with a Normal, Error or Pause state. On Windows major version 6 or later,
 * the state is sent to the native control with PBM_SETSTATE. Below version 6, the control paints
 * itself with a hue-shifted chunk bitmap when ProgressBarRenderer is supported, and otherwise only
 * changes ForeColor.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MiraTia.Utils
{
	public class ProgressBarEx : ProgressBar
	{
		/// <summary>
		/// These enum values are not sent directly: ChangeStateVista maps them to 1, 2 and 3.
		/// </summary>
		public enum ProgressBarState
		{
			Normal = 0,
			Error = 1,
			Pause = 2,
		}

		private static class NativeMethods
		{
			public const uint PBM_SETPOS = 0x0402;
			public const uint PBM_SETSTATE = 0x0410;

			[DllImport("user32.dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wparam, IntPtr lparam);
		}

		private ProgressBarState state;

		protected override void Dispose(bool disposing)
		{
			DisposeChunkBitmap();
			base.Dispose (disposing);
		}

		public ProgressBarEx()
			: base()
		{
		}

		public new int Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				if (base.Value == value) return;

				base.Value = value;

				// On version 6 or later with a non-Normal state, the position is also sent
				// straight to the native control after the base setter runs.
				if (state != ProgressBarState.Normal
					&& Environment.OSVersion.Version.Major >= 6)
				{
					NativeMethods.SendMessage(Handle, NativeMethods.PBM_SETPOS, (IntPtr)value, IntPtr.Zero);
				}
			}
		}

		private void ChangeStatePreVista()
		{
			// UserPaint is on only for a non-Normal state with renderer support. In the Normal
			// state, native painting is used even though a bitmap is built.
			SetStyle(ControlStyles.UserPaint, state != ProgressBarState.Normal && ProgressBarRenderer.IsSupported);

			if (ProgressBarRenderer.IsSupported)
			{
				CreateChunkBitmap();
				Invalidate();
				return;
			}

			switch (state)
			{
				case ProgressBarState.Normal:
					ForeColor = SystemColors.Highlight;
					break;
				case ProgressBarState.Error:
					ForeColor = Color.Red;
					break;
				default: // Paused
					ForeColor = Color.Yellow;
					break;
			}
		}

		private void ChangeStateVista()
		{
			switch (state)
			{
				case ProgressBarState.Normal:
					NativeMethods.SendMessage(Handle, NativeMethods.PBM_SETSTATE, (IntPtr)1, IntPtr.Zero);
					break;
				case ProgressBarState.Error:
					NativeMethods.SendMessage(Handle, NativeMethods.PBM_SETSTATE, (IntPtr)2, IntPtr.Zero);
					break;
				default: // Paused
					NativeMethods.SendMessage(Handle, NativeMethods.PBM_SETSTATE, (IntPtr)3, IntPtr.Zero);
					break;
			}
		}

		public ProgressBarState State
		{
			get
			{
				return state;
			}
			set
			{
				if (state == value) return;

				state = value;

				// Major version below 6 takes the self-painting or ForeColor path.
				if (Environment.OSVersion.Version.Major < 6)
				{
					ChangeStatePreVista();
				}
				else
				{
					ChangeStateVista();
				}
			}
		}

		protected override void OnSystemColorsChanged(EventArgs e)
		{
			// Theme colors may have changed, so the chunk bitmap or ForeColor is rebuilt from the
			// current state.
			if (Environment.OSVersion.Version.Major < 6) ChangeStatePreVista();
			base.OnSystemColorsChanged(e);
		}

		private Bitmap chunkBitmap;

		private void CreateChunkBitmap()
		{
			DisposeChunkBitmap();

			// 세로줄의 굵기(가로,width)
			int chunkThickness = ProgressBarRenderer.ChunkThickness;
			// Six pixels are taken off to leave 3 px above and below, matching the y = 3 used in
			// OnPaint. For example, Height 23 gives a 17 px chunk.
			int barHeight = Height - 6;

			Bitmap bmp = chunkBitmap = new Bitmap(chunkThickness, barHeight);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				ProgressBarRenderer.DrawHorizontalChunks
					(g, new Rectangle(0, 0, chunkThickness, barHeight));
			}

			Color col;
			{
				float hueBase;

				col = bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
				// The center pixel's hue h sets the shift. Error uses 360 - h, which moves the
				// center to 0 (red). Pause uses 420 - h, which moves it to 60 (yellow). For
				// example, h = 120 gives Pause a shift of 300, and 120 + 300 - 360 = 60.
				switch (state)
				{
					case ProgressBarState.Normal:
						hueBase = 0;
						break;
					case ProgressBarState.Error:
						hueBase = 360 - col.GetHue();
						break;
					default: // Paused
						hueBase = 420 - col.GetHue();
						if (hueBase >= 360) hueBase -= 360;
						break;
				}

				for (int y = 0; y < barHeight; y++)
				{
					for (int x = 0; x < chunkThickness; x++)
					{
						col = bmp.GetPixel(x, y);
						byte alpha = col.A;
						float hue = col.GetHue();
						float sat = col.GetSaturation();
						float brt = col.GetBrightness();
						hue += hueBase;
						// Both h and the shift are below 360, so one subtraction is enough. A sum
						// of exactly 360 is kept, which FromAhsl accepts.
						if (hue > 360) hue -= 360;
						bmp.SetPixel(x, y, FromAhsl(alpha, hue, sat, brt));
					}
				}
			}
		}

		private void DisposeChunkBitmap()
		{
			if (chunkBitmap != null)
			{
				chunkBitmap.Dispose();
				// Nulling the field makes repeated calls harmless and lets OnSizeChanged tell
				// whether a bitmap exists.
				chunkBitmap = null;
			}
		}

		protected override void OnSizeChanged (EventArgs e)
		{
			// Only the height matters, because the chunk width comes from
			// ProgressBarRenderer.ChunkThickness.
			if (chunkBitmap != null && chunkBitmap.Height != Height - 6)
			{
				CreateChunkBitmap();
			}

 			base.OnSizeChanged (e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!ProgressBarRenderer.IsSupported)
			{
				return;
			}

			// Draw the border
			ProgressBarRenderer.DrawHorizontalBar
				(e.Graphics, new Rectangle(0, 0, Width, Height));
			int drawableWidth = Width - 1;

			// Draw the progress
			int progressWidth = Convert.ToInt32((double)(Width * Value) / Maximum) + 4;

			int step = chunkBitmap.Width + ProgressBarRenderer.ChunkSpaceThickness;
			for (int x = 4; x < progressWidth; x += step)
			{
				e.Graphics.DrawImage(chunkBitmap, x, 3,
					Math.Min(chunkBitmap.Width, drawableWidth - x), chunkBitmap.Height);
			}

			base.OnPaint(e);
		}

		/// <summary>
		/// Left empty so no background is erased; OnPaint draws the full bar over the whole client
		/// area first.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		#region FromAhsl
		/// <summary>
		/// Creates a new instance of the Color structure from alpha, hue, saturation and brightness values.
		/// </summary>
		/// <param name="alpha">The alpha component. Valid values are 0 through 255.</param>
		/// <param name="hue">The hue. Valid values are 0 through 360.</param>
		/// <param name="saturation">The saturation. Valid values are 0 through 1.</param>
		/// <param name="brightness">The brightness. Valid values are 0 through 1.</param>
		/// <returns>The new <see cref="Color"/>.</returns>
		public static Color FromAhsl(int alpha, float hue, float saturation, float brightness)
		{
			if (0 > alpha || 255 < alpha)
				throw new ArgumentOutOfRangeException("alpha", alpha,
					"Value must be within a range of 0 - 255.");
			if (0f > hue || 360f < hue)
				throw new ArgumentOutOfRangeException("hue", hue,
					"Value must be within a range of 0 - 360.");
			if (0f > saturation || 1f < saturation)
				throw new ArgumentOutOfRangeException("saturation", saturation,
					"Value must be within a range of 0 - 1.");
			if (0f > brightness || 1f < brightness)
				throw new ArgumentOutOfRangeException("brightness", brightness,
					"Value must be within a range of 0 - 1.");

			if (0 == saturation)
			{
				return
					Color.FromArgb
					(
					alpha,
					Convert.ToInt32(brightness * 255),
					Convert.ToInt32(brightness * 255),
					Convert.ToInt32(brightness * 255)
					);
			}

			float fMax, fMid, fMin;
			int iSextant;

			// These are the largest and smallest channel values for the given lightness. For
			// example, brightness 0.5 and saturation 1 give fMax 1 and fMin 0.
			if (0.5 < brightness)
			{
				fMax = (brightness - (brightness * saturation)) + saturation;
				fMin = (brightness + (brightness * saturation)) - saturation;
			}
			else
			{
				fMax = brightness + (brightness * saturation);
				fMin = brightness - (brightness * saturation);
			}

			// The sextant is 0 to 5, or 6 for a hue of exactly 360, which falls to the default
			// case.
			iSextant = (int)Math.Floor(hue / 60f);

			// Hues from 300 up are made negative so that sextants 5, 6 and 0 interpolate around
			// red together.
			if (300f <= hue)
				hue -= 360f;

			hue /= 60f;
			// The hue becomes an offset from its sextant pair's center, in the range -1 to 1. For
			// example, a hue of 90 in sextant 1 gives 1.5 - 2 = -0.5, and the odd branch gives
			// fMid 0.5. With fMax 1 and fMin 0, that yields (128, 255, 0).
			hue -= 2f * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
			if (0 == iSextant % 2)
				fMid = hue * (fMax - fMin) + fMin;
			else
				fMid = fMin - hue * (fMax - fMin);

			var iMax = Convert.ToInt32(fMax * 255);
			var iMid = Convert.ToInt32(fMid * 255);
			var iMin = Convert.ToInt32(fMin * 255);

			// Each sextant picks which channel gets the max, mid and min values. Sextants 0 and 6
			// use the default red-max order.
			switch (iSextant)
			{
				case 1:
					return Color.FromArgb(alpha, iMid, iMax, iMin);
				case 2:
					return Color.FromArgb(alpha, iMin, iMax, iMid);
				case 3:
					return Color.FromArgb(alpha, iMin, iMid, iMax);
				case 4:
					return Color.FromArgb(alpha, iMid, iMin, iMax);
				case 5:
					return Color.FromArgb(alpha, iMax, iMin, iMid);
				default:
					return Color.FromArgb(alpha, iMax, iMid, iMin);
			}
		}
		#endregion
	}
}
