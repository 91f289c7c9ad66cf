/*
 * Serializes the route, object and panorama data as gzip-compressed JSON. Saving uses fastJSON,
 * loading bytes uses Unity's JsonUtility, and loading a file streams through a JsonSerializer with
 * a VectorDataConverter.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using fastJSON;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;
using Mapbox.Json;

namespace PeldaRia.AR
{
	[System.Serializable]
	public class ARData
	{
		#region Public Variables

		public ARRouteData Route;
		public ARObjectData[] Objects;
		public ARPanoramaData[] Panoramas;
		public ARPanoramaData[] Panoramas20;

		#endregion

		#region Public Functions

		public byte[] SaveToByteData()
		{
			var json = JSON.ToJSON(this);
			return json.ToGzipBytes();
		}

		public static ARData LoadFromByteData(byte[] data)
		{
			// The data must be gzip-compressed UTF text JSON. It is decompressed into a single
			// string before parsing.
			var json = data.UncompressGzipToString();
			return JsonUtility.FromJson<ARData>(json);
		}

		public static ARData LoadFromFile(string path)
		{
			var serializer = new JsonSerializer();
			serializer.Converters.Add(new VectorDataConverter());

			// Reads are streamed from file, through gzip decompression and a UTF-8 reader, into
			// the deserializer, without building one large string.
			using (var stream = File.Open(path, FileMode.Open))
			{
				using var stream2 = new GZipStream(stream, CompressionMode.Decompress);
				using var sr = new StreamReader(stream2, Encoding.UTF8);
				using JsonReader reader = new JsonTextReader(sr);
				return serializer.Deserialize<ARData>(reader);
			}
		}

		#endregion
	}
}
