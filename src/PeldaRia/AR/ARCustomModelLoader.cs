/*
 * Loads single-object asset bundles, from a URL or a local file, and caches the model and its
 * bundle under the lower-cased URL. A repeat request for the same URL returns the cached model
 * without loading again. Bundles that hold any number of assets other than one are unloaded and
 * give null. Load failures are logged and give null. CleanModels unloads every cached bundle and
 * empties both caches.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PeldaRia.Logging;
using UnityEngine;
using AiUnity.NLog.Core;

namespace PeldaRia.AR
{
	public static class ARCustomModelLoader
	{
		#region Public Functions

		public static GameObject LoadModelFromUrl(string url)
		{
			// Lower-casing makes the cache ignore case differences in URLs.
			url = url.ToLower();
			if (loadedModels.ContainsKey(url))
				return loadedModels[url];

			try
			{
				var wc = new WebClient();
				// The download runs synchronously, so the calling thread waits for the whole file.
				var data = wc.DownloadData(url);
				wc.Dispose();
				var assetBundle = AssetBundle.LoadFromMemory(data);
				var objects = assetBundle.LoadAllAssets();
				if (objects.Length != 1)
				{
					// Passing true also unloads any objects already loaded from the bundle.
					assetBundle.Unload(true);
					return null;
				}

				var model = (GameObject) objects[0];
				loadedModels.Add(url, model);
				// The bundle is kept so that CleanModels can unload it later.
				loadedBoundles.Add(url, assetBundle);
				return model;
			}
			catch (Exception e)
			{
				log.Error(e, "Failed load custom model asset file url:" + url);
			}

			return null;
		}

		/// <summary>
		/// Only looks in the cache and never loads, so it gives null until a load for that URL has
		/// succeeded.
		/// </summary>
		public static GameObject GetModelForUrl(string url)
		{
			url = url.ToLower();
			if (!loadedModels.ContainsKey(url))
				return null;

			return loadedModels[url];
		}

		public static void CleanModels()
		{
			foreach (var name in loadedBoundles.Keys)
			{
				// Passing true also destroys the models handed out earlier, so callers must not
				// keep using them afterwards.
				loadedBoundles[name].Unload(true);
			}

			loadedModels.Clear();
			loadedBoundles.Clear();
		}
		/// <summary>
		/// The cache key is the URL, not the path, so a file load and a URL load of the same URL
		/// share one entry.
		/// </summary>
		public static GameObject LoadModelFromFile(string url, string path)
		{
			url = url.ToLower();
			if (loadedModels.ContainsKey(url))
				return loadedModels[url];

			try
			{
				var assetBundle = AssetBundle.LoadFromFile(path);
				var objects = assetBundle.LoadAllAssets();
				if (objects.Length != 1)
				{
					assetBundle.Unload(true);
					return null;
				}

				var model = (GameObject) objects[0];
				loadedModels.Add(url, model);
				loadedBoundles.Add(url, assetBundle);
				return model;
			}
			catch (Exception e)
			{
				log.Error(e, "Failed load custom model asset file path:" + path + " url:" + url);
			}

			return null;
		}

		#endregion

		#region Private Variables

		private static readonly Dictionary<string, GameObject> loadedModels = new Dictionary<string, GameObject>();
		private static readonly Dictionary<string, AssetBundle> loadedBoundles = new Dictionary<string, AssetBundle>();
		private static readonly NLogger log = SydenorLogger.GetLogger();

		#endregion
	}
}
