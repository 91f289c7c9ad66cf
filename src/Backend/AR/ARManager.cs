/*
 * Manages AR content downloads and jersey texture bundles for the Unity client. Six file caches,
 * each in its own subdirectory of the large-data directory, are loaded by Init, trimmed or wiped
 * by the clearing methods, and filled on demand through GetRefreshedAsync or GetAndRefresh.
 * LoadARData reads an AR file, then fetches its panoramas concurrently and its models with an idle
 * timeout, dropping or skipping whatever fails. Jersey asset bundles are reference-counted across
 * three dictionaries keyed by jersey id: LoadModelTextures opens or reuses a bundle, and
 * UnloadModelTextures releases it when the count reaches zero.
 */
#define NLOG_ALL

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using PeldaRia.Logging;
using PeldaRia.Concurrency;
using PeldaRia.AR;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Http.RequestManager;
using UnityEngine;
using PeldaRia.Configurations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.AR
{
    [UsedImplicitly]
    public class ARManager : ICachedData
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Number of LoadModelTextures callers holding each jersey's bundle. A key exists here only
        /// while the same key is also in loadedBundles and bundleTextures, because all three are
        /// added and removed together.
        /// </summary>
        private readonly Dictionary<string, int> texReferences = new Dictionary<string, int>();
        private readonly Dictionary<string, ModelTexturesList> bundleTextures = new Dictionary<string, ModelTexturesList>();
        /// <summary>
        /// Open Unity asset bundles, kept so UnloadModelTextures can release them and so
        /// LoadTexturesFromBundle never opens the same bundle twice.
        /// </summary>
        private readonly Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Maps the local cache path returned for each jersey to that jersey's data, so
        /// CacheJersey_ItemRefreshed can tell which jersey a refreshed file belongs to; a path
        /// returned again overwrites its entry.
        /// </summary>
        private readonly Dictionary<string, ARJerseyData> jerseyBundleFiles = new Dictionary<string, ARJerseyData>();

        /// <summary>
        /// Seconds LoadModels keeps waiting with no newly finished download before it stops waiting
        /// for the rest.
        /// </summary>
        private const int LoadModelsIdleTimeoutSeconds = 10;

        /// <summary>
        /// File-count limits used by ClearCacheByCapacity. The Desktop values apply on Windows and
        /// macOS builds, and the Mobile values apply on any other build.
        /// </summary>
        private const int MaxPanoramaCachedFilesDesktop = 40;
        private const int MaxPanoramaCachedFilesMobile = 10;
        
        private const int MaxARModelsCachedFilesDesktop = 200;
        private const int MaxARModelsCachedFilesMobile = 50;
        
        private const int MaxChunkSegmentsCachedFilesDesktop = 2000;
        private const int MaxChunkSegmentsFilesMobile = 500;
        
        private static string DataDir => AppConfig.LargeDataDir;

        private readonly FileUrlCache cache;
        private readonly FileUrlCache cacheJersey;
        private readonly FileUrlCache cacheModels;
        private readonly FileUrlCache cachePanoramas;
        private readonly FileUrlCache cacheOmniModePanoramas;
        private readonly FileUrlCache cacheOmniModeChunks;
        private readonly IEventAggregator messenger;
        
        /// <summary>
        /// Last non-null result of GetJerseyList; it stays null until one response has come back.
        /// </summary>
        private IReadOnlyList<ARJerseyData> cachedJerseysList;
        private IBuildConfig buildConfig;

        private bool IsWinOrMacOS => buildConfig.IsOsx || buildConfig.IsWin;
        private int ARModelsCachedFilesCount => IsWinOrMacOS ? MaxARModelsCachedFilesDesktop : MaxARModelsCachedFilesMobile;
        private int ARPanoramaCachedFilesCount => IsWinOrMacOS ? MaxPanoramaCachedFilesDesktop : MaxPanoramaCachedFilesMobile;
        private int AROmniModeSegmentsCachedFilesCount => IsWinOrMacOS ? MaxChunkSegmentsCachedFilesDesktop : MaxChunkSegmentsFilesMobile;
        
        /// <summary>
        /// Only the general AR file cache gets a retry policy, built from 4 and a linear delay
        /// generator; the other five caches use the constructor without one.
        /// </summary>
        public ARManager(IBuildConfig buildConfig)
        {
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));
            
            var root = DataDir;

            var dir = Path.Combine(root, "ar");

            var retry = new DownloaderRetryPolicy(4, DownloaderRetryPolicy.LinearDelayGenerator);
            cache = new FileUrlCache(dir, TimeSpan.FromDays(1), TimeSpan.FromDays(180), retry);

            var dirPano = Path.Combine(root, "pano");
            cachePanoramas = new FileUrlCache(dirPano, TimeSpan.FromDays(1), TimeSpan.FromDays(180));

            var dirJersey = Path.Combine(root, "jersey");
            cacheJersey = new FileUrlCache(dirJersey, TimeSpan.FromDays(3), TimeSpan.FromDays(180));

            var dirModels = Path.Combine(root, "models");
            cacheModels = new FileUrlCache(dirModels, TimeSpan.FromDays(10), TimeSpan.FromDays(180));

            var dirChunks = Path.Combine(root, "chunks");
            cacheOmniModeChunks = new FileUrlCache(dirChunks, TimeSpan.FromDays(10), TimeSpan.FromDays(180));
            
            var dirOmniPano = Path.Combine(root, "panoOmni");
            cacheOmniModePanoramas = new FileUrlCache(dirOmniPano, TimeSpan.FromDays(10), TimeSpan.FromDays(180));

            // The event aggregator is taken from the Caliburn.Micro IoC container, so it has to be
            // available there when an ARManager is constructed.
            messenger = IoC.Get<IEventAggregator>();
        }

        /// <summary>
        /// Wipes the omni-mode panorama cache outright and trims the model, panorama and chunk
        /// caches to the platform limit, e.g. 50 model files on a build that is neither Windows nor
        /// macOS. The general AR cache and the jersey cache are left alone.
        /// </summary>
        public void ClearCacheByCapacity()
        {
            cacheOmniModePanoramas.ClearAll();
            cacheModels.DeleteByCapacity(ARModelsCachedFilesCount);
            cachePanoramas.DeleteByCapacity(ARPanoramaCachedFilesCount);
            cacheOmniModeChunks.DeleteByCapacity(AROmniModeSegmentsCachedFilesCount);
        }

        /// <summary>
        /// Empties the general AR, jersey, model and panorama caches; the two omni-mode caches are
        /// not cleared here.
        /// </summary>
        public void ClearCachedData()
        {
            cache.ClearAll();
            cacheJersey.ClearAll();
            cacheModels.ClearAll();
            cachePanoramas.ClearAll();
        }
        
        public void ClearCachedJerseys()
        {
            // Returns early when the jersey subdirectory was never created, so ClearAll runs only
            // against an existing folder.
            if (!Directory.Exists(Path.Combine(DataDir, "jersey")))
            {
                return;
            }

            cacheJersey.ClearAll();
        }

        /// <summary>
        /// Loads all six caches, then subscribes to jersey refreshes. Paths recorded by
        /// GetJerseyList are announced only through this subscription.
        /// </summary>
        public void Init()
        {
            cache.Load();
            cacheJersey.Load();
            cacheModels.Load();
            cachePanoramas.Load();
            cacheOmniModeChunks.Load();
            cacheOmniModePanoramas.Load();
            
            cacheJersey.ItemRefreshed += CacheJersey_ItemRefreshed;
        }

        /// <summary>
        /// Publishes a JerseyDownloadedMessage on the UI thread only for files that GetJerseyList
        /// has registered; refreshes of any other path are ignored.
        /// </summary>
        private void CacheJersey_ItemRefreshed(object sender, FileUrlCacheEventArgs e)
        {
            if (jerseyBundleFiles.ContainsKey(e.FilePath))
            {
                messenger.PublishOnUIThread(new JerseyDownloadedMessage(jerseyBundleFiles[e.FilePath]));
            }
        }

        /// <summary>
        /// Uses the route id as the cache key, so each route keeps one AR file. Returns null for a
        /// route without a URL, or when the refreshed path has no file on disk.
        /// </summary>
        public async Task<string> GetARFileAsync(RouteInfoData route, CancellationToken token)
        {
            var url = route.ARFileUrl;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            var key = route.Id.ToString();
            var dir = await cache.GetRefreshedAsync(key, url, QueueId.Main, token);

            if (!File.Exists(dir))
            {
                return null;
            }
            
            return dir;
        }



        /// <summary>
        /// Fire-and-forget wrapper around GetJerseyList. Callers cannot await it, and its result is
        /// only visible through cachedJerseysList.
        /// </summary>
        public async void LoadJerseys()
        {
            await GetJerseyList();
        }
        
        /// <summary>
        /// Opens a jersey's downloaded bundle once and picks its three textures by exact lower-case
        /// asset name. For jersey 7 these names are 7_jersey_male, 7_helm_male and 7_bike_male; any
        /// other asset is ignored.
        /// </summary>
        private void LoadTexturesFromBundle(int jerseyId)
        {
            var jerseyKey = GetJerseyKey(jerseyId);
            
            // A bundle that is already open is left as it is, and its reference count is handled
            // by the caller.
            if (loadedBundles.ContainsKey(jerseyKey))
            {
                return;
            }

            var path = Path.Combine(DataDir, "jersey", jerseyKey);
            // When the file is absent from the jersey directory, nothing is registered, so
            // LoadModelTextures falls back to built-in textures.
            if (!File.Exists(path))
            {
                log.Warn($"Asset jersey texture id:{jerseyId} has not yet been downloaded");
                return;
            }

            try
            {
                var AssetsFromFiles = AssetBundle.LoadFromFile(path);
                UnityEngine.Object[] ListAssets = AssetsFromFiles.LoadAllAssets();
                const string gender = "male";
                var jerseyName = $"{jerseyId}_jersey_{gender}";
                var helmName = $"{jerseyId}_helm_{gender}";
                var bikeName = $"{jerseyId}_bike_{gender}";

                var modelTexturesList = new ModelTexturesList();
                for (var i = 0; i < ListAssets.Length; i++)
                {
                    var assetName = ListAssets[i].name.ToLower();
                    if (assetName.Equals(jerseyName))
                    {
                        modelTexturesList.JerseyTexture = (Texture2D) ListAssets[i];
                    }
                    else if (assetName.Equals(helmName))
                    {
                        modelTexturesList.HelmTexture = (Texture2D) ListAssets[i];
                    }
                    else if (assetName.Equals(bikeName))
                    {
                        modelTexturesList.BikeTexture = (Texture2D) ListAssets[i];
                    }
                }

                // All three dictionaries are filled together with a starting count of 1, which is
                // the reference taken by the LoadModelTextures call that triggered this load. An
                // exception before this point leaves none of them changed.
                bundleTextures.Add(jerseyKey, modelTexturesList);
                loadedBundles.Add(jerseyKey, AssetsFromFiles);
                texReferences.Add(jerseyKey, 1);
            }
            catch (Exception ex)
            {
                log.Warn(ex, $"Loading asset jersey texture id:{jerseyId} failed");
            }
        }
        
        public bool IsTexturesLoaded(int jerseyId)
        {
            var jerseyKey = GetJerseyKey(jerseyId);
            return bundleTextures.ContainsKey(jerseyKey);
        }

        /// <summary>
        /// Returns the jersey's textures with built-in fallbacks for any that are missing. The
        /// referenced flag reports whether this call took a reference that must later be released
        /// with UnloadModelTextures. The count is compared before and after: a reused bundle goes
        /// from n to n+1, a freshly opened one from 0 to 1, and a bundle that could not be opened
        /// stays at 0, which gives false.
        /// </summary>
        public ModelTexturesList LoadModelTextures(int jerseyId, out bool referenced)
        {
            var jerseyKey = GetJerseyKey(jerseyId);
            var refCount = GetTextureReferenceCount(jerseyId);
            if (bundleTextures.TryGetValue(jerseyKey, out var modelTextures))
            {
                texReferences[jerseyKey]++;
            }
            else
            {
                LoadTexturesFromBundle(jerseyId);
                if (!bundleTextures.TryGetValue(jerseyKey, out modelTextures))
                {
                    modelTextures = new ModelTexturesList();
                }
            }
            
            // Fallbacks are filled in after the lookup, so a bundle that lacks, for example, its
            // helm texture still yields a complete set.
            if (modelTextures.JerseyTexture == null)
            {
                modelTextures.JerseyTexture = LoadUniversalJerseyTexture();
            }

            if (modelTextures.HelmTexture == null)
            {
                modelTextures.HelmTexture = LoadUniversalHelmTexture();
            }
            
            if (modelTextures.BikeTexture == null)
            {
                modelTextures.BikeTexture = LoadUniversalBikeTexture(jerseyId);
            }


            referenced = GetTextureReferenceCount(jerseyId) > refCount;

            return modelTextures;
        }

        /// <summary>
        /// Releases one reference taken by LoadModelTextures; ids that were never loaded are
        /// ignored. At zero the bundle is unloaded with true, which in Unity also destroys the
        /// objects loaded from it, and the jersey's entries leave all three dictionaries.
        /// </summary>
        public void UnloadModelTextures(int jerseyId)
        {
            var jerseyKey = GetJerseyKey(jerseyId);
            if (!texReferences.ContainsKey(jerseyKey))
            {
                return;
            }
            var refCount = --texReferences[jerseyKey];

            if (refCount != 0)
            {
                return;
            }
            
            loadedBundles[jerseyKey].Unload(true);
            
            texReferences.Remove(jerseyKey);
            loadedBundles.Remove(jerseyKey);
            bundleTextures.Remove(jerseyKey);
        }
        
        public IReadOnlyList<ARJerseyData> GetCachedJerseyList()
        {
            return cachedJerseysList;
        }
        
        /// <summary>
        /// Fetches the jersey list from the server and remembers it. For each jersey it asks the
        /// jersey cache for that jersey's file on the Jerseys queue and records the returned path
        /// for refresh announcements. GenderMask from the response is overwritten with 3 on every
        /// item, and a null response leaves the earlier cached list untouched.
        /// </summary>
        public async Task<IReadOnlyList<ARJerseyData>> GetJerseyList()
        {
            var listTask = new ApiOperationGetJerseyList();
            var jersey = await listTask.SendAsync();

            if (jersey != null)
            {
                cachedJerseysList = jersey; 
                foreach (var j in jersey)
                {
                    var path = cacheJersey.GetAndRefresh(j.GetKey(), j.GetUrl(), QueueId.Jerseys);
                    jerseyBundleFiles[path] = j;
                    j.GenderMask = 3;
                }
            }
            
            return jersey;
        }

        /// <summary>
        /// Applies the same cache call to the jersey, model, panorama and general AR caches; the
        /// omni-mode caches are not included.
        /// </summary>
        public void TryUpdateTo_0_12_3()
        {
            cacheJersey.TryUpdateTo_0_12_3();
            cacheModels.TryUpdateTo_0_12_3();
            cachePanoramas.TryUpdateTo_0_12_3();
            cache.TryUpdateTo_0_12_3();            
        }
        
        /// <summary>
        /// Delegates only to the model cache's TryUpdateTo_0_12_3 call.
        /// </summary>
        public void DeleteModels()
        {
            cacheModels.TryUpdateTo_0_12_3();   
        }

        /// <summary>
        /// Runs three stages in order: parse the AR file on a thread-pool thread, download
        /// panoramas, then download and load models. Each stage reports its start to progress with
        /// 0, and cancellation is checked after every stage, so a cancelled token throws
        /// OperationCanceledException instead of returning partial data. A null path throws
        /// NullReferenceException, and a file that parses to null returns null.
        /// </summary>
        public async Task<ARData> LoadARData(string path, CancellationToken token, Action<LoadARDataProgress, float> progress = null)
        {
            if (path == null)
            {
                throw new NullReferenceException(nameof(path));
            }

            log.Info("Loading AR file");
            progress?.Invoke(LoadARDataProgress.LoadingARFile, 0);
            
            ARData arData = null;

            await Task.Run(() =>
            {
                arData = ARData.LoadFromFile(path);
            });

            token.ThrowIfCancellationRequested();
            
            if (arData == null)
            {
                return null;
            }

            log.Info("Loading panoramas");
            progress?.Invoke(LoadARDataProgress.LoadingPanoramas, 0);
            await LoadPanoramas(arData, token, progress);

            token.ThrowIfCancellationRequested();

            log.Info("Loading AR models");
            progress?.Invoke(LoadARDataProgress.LoadingModels, 0);
            await LoadModels(arData, token, progress);

            token.ThrowIfCancellationRequested();

            return arData;
        }
        
        /// <summary>
        /// Запускает параллельную закачку панорам,
        /// панорамы, которые удалось закачать,
        /// прописываются в arData.Panoramas
        /// </summary>
        /// <exception cref="NullReferenceException"></exception>
        private async Task LoadPanoramas(ARData arData, CancellationToken token, Action<LoadARDataProgress, float> progress = null)
        {
            if (arData == null)
            {
                throw new NullReferenceException(nameof(arData));
            }

            if (arData.Panoramas == null || arData.Panoramas.Length == 0)
            {
                return;
            }

            var loadedPanoramas = new List<ARPanoramaData>();
            
            var loadedSum = 0;
            
            // Starts every download at once. Each finished panorama has its url replaced by the
            // local file path and is kept; a failed one is logged and dropped. With 4 panoramas of
            // which 3 download, arData.Panoramas ends up holding those 3 in the order they were
            // added.
            await Task.WhenAll(arData.Panoramas.Select(async panorama =>
            {
                {
                    var fileUrl = await GetPanoramaTextureFileAsync(panorama, token);

                    if (!string.IsNullOrEmpty(fileUrl))
                    {
                        panorama.url = fileUrl;
                        loadedPanoramas.Add(panorama);
                    }
                    else
                    {
                        log.Warn($"downloading of pano {panorama.url} has failed");
                    }
                    
                    loadedSum++;
                }
                
                // Progress is posted to the UI thread as the finished count over the original
                // panorama count, e.g. 3 of 4 gives 0.75.
                PlatformProvider.Current.BeginOnUIThread(() => progress?.Invoke(LoadARDataProgress.LoadingPanoramas, loadedSum / (float) arData.Panoramas.Length));
            }));

            token.ThrowIfCancellationRequested();
            
            arData.Panoramas = loadedPanoramas.ToArray();
        }

        /// <summary>
        /// Downloads the current platform's variant by appending an underscore and the lower-case
        /// platform name to the URL, but keys the cache by a hash of the bare URL. Returns null
        /// when the URL is empty or when no file exists after the refresh.
        /// </summary>
        public async Task<string> GetPanoramaTextureFileAsync(ARPanoramaData panoData, CancellationToken token)
        {
            if (string.IsNullOrEmpty(panoData.url))
            {
                return null;
            }

            var fileUrl = panoData.url + "_" + PlatformMethods.GetPlatform().ToLower();
            var key = $"pano{panoData.url.GetHashCode()}";
            var filePath = await cachePanoramas.GetRefreshedAsync(key, fileUrl, QueueId.Panoramas, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(filePath))
            {
                return null;
            }

            return filePath;
        }     
        
        /// <summary>
        /// Same lookup as GetPanoramaTextureFileAsync, but the file is stored in the omni-mode
        /// panorama cache under an omnipano key, and ClearCacheByCapacity wipes that cache
        /// entirely.
        /// </summary>
        public async Task<string> GetOmniModePanoramaTextureFileAsync(ARPanoramaData panoData, CancellationToken token)
        {
            if (string.IsNullOrEmpty(panoData.url))
            {
                return null;
            }

            var fileUrl = panoData.url + "_" + PlatformMethods.GetPlatform().ToLower();
            var key = $"omnipano{panoData.url.GetHashCode()}";
            var filePath = await cacheOmniModePanoramas.GetRefreshedAsync(key, fileUrl, QueueId.Panoramas, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(filePath))
            {
                return null;
            }

            return filePath;
        }          

       	/// <summary>
       	/// Downloads every distinct model URL concurrently and waits until all report back, or
       	/// until none has finished for LoadModelsIdleTimeoutSeconds. It then loads each file that
       	/// arrived through ARCustomModelLoader.
       	/// </summary>
       	private async Task LoadModels(ARData arData, CancellationToken token, Action<LoadARDataProgress, float> progress = null)
		{
            if (arData == null)
            {
                throw new NullReferenceException(nameof(arData));
            }

            if (arData.Objects == null || arData.Objects.Length == 0)
            {
                return;
            }

			var loadedSum = 0;
			
			var downloadResults = new Dictionary<string, string>();
			
			var downloadThreads = new List<Task>();
		    foreach (var arModel in arData.Objects)
		    {
		        if (string.IsNullOrEmpty(arModel.CustomUrl))
		        {
		            continue;
		        }

		        // The platform suffix is written back into the object, so the URL later passed to
		        // ARCustomModelLoader is the suffixed one. Duplicates are detected after
		        // suffixing, so each distinct file is fetched only once.
		        arModel.CustomUrl = arModel.CustomUrl + "_" + PlatformMethods.GetPlatform().ToLower();
                
		        if (downloadResults.ContainsKey(arModel.CustomUrl))
		        {
		            continue;
		        }

		        // URLs containing chunk_segment are resolved through the chunk cache, and all
		        // others through the model cache.
		        var isChunkSegment = arModel.CustomUrl != null && arModel.CustomUrl.Contains("chunk_segment");
		        
		        // The Task wraps an async lambda, so it counts as finished at the lambda's first
		        // await. Completion is therefore tracked through loadedSum rather than through
		        // downloadThreads.
		        var task = new Task(async () =>
		        {
		            var result = isChunkSegment ? await GetChunkSegmentFileAsync(arModel.CustomUrl, token) : await GetModelFileAsync(arModel.CustomUrl, token);

		            float fraction;
		            lock (downloadResults)
		            {
		                downloadResults[arModel.CustomUrl] = result;
		                loadedSum++;
		                // The fraction is taken over the URLs registered so far, so it can drop if
		                // a download finishes while the loop is still adding entries.
		                fraction = loadedSum / (float) downloadResults.Count;
		            }
		            
		            if (string.IsNullOrEmpty(result))
		            {
		                log.Warn($"download model {arModel.CustomUrl} has failed");
		            }

		            PlatformProvider.Current.BeginOnUIThread(() => progress?.Invoke(LoadARDataProgress.LoadingModels, fraction)); 
		            
		        });

			    // A null placeholder is registered before the task starts, so
			    // downloadResults.Count includes every pending URL and the wait loop below cannot
			    // finish early.
			    lock (downloadResults)
			    {
			        downloadResults[arModel.CustomUrl] = null;
			    }
			    downloadThreads.Add(task);
				task.Start();
			}
			
			await Task.Run(() =>
			{
				var clock = Clock.ClockInstance;
				var prevLoadedCount = loadedSum;
				var prevLoadCountUpdateTime = clock.Now;
				// Polls every 100 ms. With 5 URLs where 3 finish and nothing more completes for
				// over 10 seconds, the loop breaks and the remaining 2 stay null.
				while (loadedSum < downloadResults.Count)
				{
					Thread.Sleep(100);

					if (loadedSum != prevLoadedCount)
					{ 
						prevLoadedCount = loadedSum;
						prevLoadCountUpdateTime = clock.Now;
					} 
					else if ((clock.Now - prevLoadCountUpdateTime).TotalSeconds > LoadModelsIdleTimeoutSeconds)
					{
						break;
					}
					
					token.ThrowIfCancellationRequested();
				}
			});

			token.ThrowIfCancellationRequested();

			// Copied under the lock because late downloads can still write results after the wait
			// ends. Entries that are still null or empty are skipped, and a failing model load is
			// only logged.
			List<KeyValuePair<string, string>> snapshot;
			lock (downloadResults)
			{
				snapshot = downloadResults.ToList();
			}
			foreach (var entry in snapshot)
			{
				var url = entry.Key;
				var path = entry.Value;
				if (!string.IsNullOrEmpty(path))
				{
					try
					{
						ARCustomModelLoader.LoadModelFromFile(url, path);
					}
					catch (Exception ex)
					{
						log.Warn(ex, "AR model file load has failed");
					}
				}
			}
		}

        /// <summary>
        /// Resolves a chunk segment through the chunk cache under a key built from the URL's hash,
        /// and returns null when nothing is on disk.
        /// </summary>
        private async Task<string> GetChunkSegmentFileAsync(string chunkUrl, CancellationToken token)
        {
            if (string.IsNullOrEmpty(chunkUrl))
            {
                return null;
            }

            var key = $"chunk{chunkUrl.GetHashCode()}";
            var filePath = await cacheOmniModeChunks.GetRefreshedAsync(key, chunkUrl, QueueId.Models, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(filePath))
            {
                return null;
            }

            return filePath;
        }
        
        /// <summary>
        /// Works like GetChunkSegmentFileAsync, but uses a model key prefix and the model cache.
        /// </summary>
        private async Task<string> GetModelFileAsync(string modelUrl, CancellationToken token)
        {
            if (string.IsNullOrEmpty(modelUrl))
            {
                return null;
            }

            var key = $"model{modelUrl.GetHashCode()}";
            var filePath = await cacheModels.GetRefreshedAsync(key, modelUrl, QueueId.Models, token);
            token.ThrowIfCancellationRequested();

            if (!File.Exists(filePath))
            {
                return null;
            }

            return filePath;
        }

        /// <summary>
        /// Returns the jersey id as decimal text, e.g. 42 gives "42". The same string is both the
        /// dictionary key and the bundle file name under the jersey directory.
        /// </summary>
        private string GetJerseyKey(int jerseyId)
        {
            return $"{jerseyId}";
        }

        /// <summary>
        /// Built-in fallback textures loaded from Unity Resources when a jersey bundle lacks its
        /// own.
        /// </summary>
        private Texture2D LoadUniversalJerseyTexture()
        {
            return Resources.Load<Texture2D>("Models/Body/Male/Textures/Male_Sydenor_Jersey_Albedo");
        }
        
        private Texture2D LoadUniversalBikeTexture(int jerseyId)
        {
            return Resources.Load<Texture2D>("Models/Bikes/Sydenor/textures/frame_albedo");
        }

        private Texture2D LoadUniversalHelmTexture()
        {
            return Resources.Load<Texture2D>("Models/Helmets/Default/Male_Helmet_DEF");
        }

        /// <summary>
        /// Возвращает к-во ссылок на текстуры для данного джерси
        /// </summary>
        private int GetTextureReferenceCount(int jerseyId)
        {
            var jerseyKey = GetJerseyKey(jerseyId);
            if (!texReferences.ContainsKey(jerseyKey))
            {
                return 0;
            }
            return texReferences[jerseyKey];
        }
    }
}
