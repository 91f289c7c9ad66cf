/*
 * Holds one 360 panorama. ARPanoramaData is its serialized form with a flat matrix array;
 * ARPanorama copies the name, frame and visibility counts, keeps the texture and rebuilds the
 * matrix. ARObjectsController reads these values to place and show it.
 */
using System;
using UnityEngine;

namespace PeldaRia.AR
{
	[Serializable]
	public class ARPanoramaData
	{
		public string name;
		public string url;
		public float frame;
		public int visibilityRear;
		public int visibilityFront;
		public float[] matrix;
	}

	public class ARPanorama
	{
		public string Name { get; private set; }
		public float Frame { get; set; }
		public Matrix4x4 Matrix { get; private set; }
		public int VisibilityFramesRear { get; private set; }
		public int VisibilityFramesFront { get; private set; }

		public Texture2D Texture { get; private set; }

		public ARPanorama(ARPanoramaData data, Texture2D texture)
		{
			Name = data.name;
			Frame = data.frame;
			VisibilityFramesRear = data.visibilityRear;
			VisibilityFramesFront = data.visibilityFront;

			// The array is read row by row: elements 0-3 become row 0, 4-7 row 1, and so on.
			// data.matrix therefore needs at least 16 values, or indexing throws
			// IndexOutOfRangeException.
			Matrix4x4 mat = Matrix4x4.identity;

			Texture = texture;
			{
				float c0, c1, c2, c3;
				c0 = data.matrix[0];
				c1 = data.matrix[1];
				c2 = data.matrix[2];
				c3 = data.matrix[3];
				mat.SetRow(0, new Vector4(c0, c1, c2, c3));

				c0 = data.matrix[4];
				c1 = data.matrix[5];
				c2 = data.matrix[6];
				c3 = data.matrix[7];
				mat.SetRow(1, new Vector4(c0, c1, c2, c3));

				c0 = data.matrix[8];
				c1 = data.matrix[9];
				c2 = data.matrix[10];
				c3 = data.matrix[11];
				mat.SetRow(2, new Vector4(c0, c1, c2, c3));

				c0 = data.matrix[12];
				c1 = data.matrix[13];
				c2 = data.matrix[14];
				c3 = data.matrix[15];
				mat.SetRow(3, new Vector4(c0, c1, c2, c3));
			}

			Matrix = mat;
		}
	}
}
