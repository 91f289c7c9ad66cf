/*
 * Holds a camera culling mask, built once in the static constructor, that includes only layers 9
 * through 31.
 */
using UnityEngine;

namespace PeldaRia.AR
{
	public static class ARCamera
	{
		#region Public Variables

		public static int CullingMask => cullingMask;

		#endregion

		#region Private Variables

		private static readonly int cullingMask;

		#endregion

		#region Construction

		static ARCamera()
		{
			var cameraCullingMask = 0;
			// Adds one bit per layer from 9 to 31. Bit 31 is the sign bit, so the resulting int is
			// negative while layers 0 to 8 stay cleared.
			for (var i = 9; i < 32; i++)
				cameraCullingMask += (1 << i);
			cullingMask = cameraCullingMask;
		}

		#endregion
	}
}
