/*
 * Provides the few Windows API calls the viewer uses through managed code: Shift state from
 * Control.ModifierKeys, and counter values from Stopwatch.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// Windows API（user32 / kernel32）の呼び出し口。キー状態は Windows Forms から、
	/// カウンタは Stopwatch から取るので、どのプラットフォームでも動く
	/// </summary>
	public static class win32
	{
		public const int VK_SHIFT = 0x10;

		/// <summary>Shiftキーが押されていれば最上位ビット(0x8000)が立つ。画面がなければ0</summary>
		public static short GetAsyncKeyState(int vKey)
		{
			// Only Shift is reported. Any other key, or a failure reading the modifier state,
			// returns 0.
			try
			{
				if (vKey == VK_SHIFT && (Control.ModifierKeys & Keys.Shift) != 0)
					return unchecked((short)0x8000);
			}
			catch
			{
			}
			return 0;
		}

		public static bool QueryPerformanceCounter(ref long count)
		{
			// Timestamp units are Stopwatch ticks; divide a difference by the frequency below to
			// get seconds.
			count = Stopwatch.GetTimestamp();
			return true;
		}

		public static bool QueryPerformanceFrequency(ref long frequency)
		{
			frequency = Stopwatch.Frequency;
			return true;
		}
	}

	public static class FormConstants
	{
		public const int VK_SHIFT = win32.VK_SHIFT;
	}
}
