/*
 * Clamps an integer to min..max; if min exceeds max, max wins: Clamp(5, 8, 3) gives 3.
 */
namespace MathCore
{
	using System;

	public static class Numbers
	{
		#region Public Methods

		public static int Clamp(int value, int min, int max)
		{
			return Math.Min(Math.Max(value, min), max);
		}

		#endregion
	}
}
