/*
 * Converts angles between degrees and radians through the PI field, and interpolates linearly
 * between two floats.
 */
namespace SharpZalvabexMath
{
#pragma warning disable RS0003
	internal class Helper
	{
		/// <summary>
		/// Both conversions read this writable field, so ToRad(180) gives 3.1415 and any
		/// reassignment changes every later conversion.
		/// </summary>
		public static float PI = 3.1415f;
		public static float ToDeg(float d)
		{
			return (float)(d * 180.0 / Helper.PI);
		}
		//Radに変換
		public static float ToRad(float d)
		{
			return (float)((double)Helper.PI * d / 180.0);
		}
		/// <summary>
		/// Rate is not clamped: Lerp(2, 4, 0.5) = 3, and Lerp(2, 4, 1.5) = 5.
		/// </summary>
		public static float Lerp(float start, float end, float rate)
		{
			return (float)(((1.0 - rate) * start) + ((double)end * rate));
		}
	}
#pragma warning restore
}
