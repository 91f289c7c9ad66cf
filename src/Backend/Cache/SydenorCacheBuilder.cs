/*
 * Fluent builder that collects cache settings into one SydenorCacheSetup and then assembles a
 * BasicSydenorAppCache. The constructor is private, so GetBuilder is the entry point; it seeds the
 * setup with a name and a factory for the item provider. Each With method changes that setup and
 * returns the same builder. Build checks the factory and the name, picks file or memory metadata
 * storage from Persist, calls the factory with the setup, and takes the cancellation and clock
 * providers from the IoC container.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Cache
{
    public class SydenorCacheBuilder<T>
    {
        /// <summary>
        /// This one setup object goes to both the cache and the item provider, so With calls made
        /// after Build still change what a built cache sees, and a second Build shares the same
        /// object.
        /// </summary>
        private readonly SydenorCacheSetup setup;

        private Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator;

        private bool cleanUpOnStartUp;

        public SydenorCacheBuilder<T> WithDefaultItemTimeValidity(TimeSpan itemTimeValidity)
        {
            this.setup.DefaultItemValidityTime = itemTimeValidity;
            return this;
        }

        public SydenorCacheBuilder<T> WithTotalSize(long totalSize)
        {
            this.setup.TotalSize = totalSize;
            return this;
        }

        /// <summary>
        /// Set 0 size
        /// </summary>
        public SydenorCacheBuilder<T> WithoutSizeLimitation()
        {
            this.setup.TotalSize = 0;
            return this;
        }

        public SydenorCacheBuilder<T> WithUserId(int userId)
        {
            this.setup.UserId = userId;
            return this;
        }

        /// <summary>
        /// Set null user id
        /// </summary>
        public SydenorCacheBuilder<T> WithoutUser()
        {
            this.setup.UserId = null;
            return this;
        }

        public SydenorCacheBuilder<T> WithDefaultLifeTime(TimeSpan defaultLifeTime)
        {
            this.setup.DefaultItemLifeTime = defaultLifeTime;
            return this;
        }

        public SydenorCacheBuilder<T> WithForceRefreshTimeLimit(TimeSpan forceRefreshTimeLimit)
        {
            this.setup.ForceRefreshTimeLimit = forceRefreshTimeLimit;
            return this;
        }

        public SydenorCacheBuilder<T> WithName(string name)
        {
            // Rejects an empty name at once, while Build repeats the check for a null or empty
            // name passed to GetBuilder.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            this.setup.Name = name;
            return this;
        }

        public SydenorCacheBuilder<T> WithCleanUpOnStart()
        {
            this.cleanUpOnStartUp = true;
            return this;
        }

        public SydenorCacheBuilder<T> WithoutCleanUpOnStart()
        {
            this.cleanUpOnStartUp = false;
            return this;
        }

        /// <summary>
        /// Should metadata be persisted
        /// </summary>
        public SydenorCacheBuilder<T> WithPersisting()
        {
            this.setup.Persist = true;
            return this;
        }

        public SydenorCacheBuilder<T> WithoutPersisting()
        {
            this.setup.Persist = false;
            return this;
        }

        private SydenorCacheBuilder(SydenorCacheSetup initSetup, Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator)
        {
            this.itemProviderCreator = itemProviderCreator;
            this.setup = initSetup ?? new SydenorCacheSetup();
        }

        public ISydenorCache<T> Build()
        {
            if (this.itemProviderCreator == null)
            {
                throw new ArgumentNullException(nameof(this.itemProviderCreator));
            }

            if (this.setup == null || string.IsNullOrEmpty(this.setup.Name))
            {
                throw new ArgumentNullException(nameof(this.setup.Name));
            }
            
            // Persist decides whether metadata is written to a file or kept only in memory.
            var provider = this.setup.Persist ? new SydenorCacheMetaDataFileProvider() : new SydenorCacheMetaDataMemoryProvider();
            // The factory runs once per Build, after all With calls, so the provider sees the
            // final settings.
            var itemProvider = itemProviderCreator(this.setup);
            var result = new BasicSydenorAppCache<T>(
                this.setup,
                itemProvider, 
                provider,
                IoC.Get<ICancellationTokenProvider>(), IoC.Get<Utils.DateTimeHelper.ICurrentDateTimeProvider>());

            if (this.cleanUpOnStartUp)
            {
                // Cleanup starts without being awaited, so Build returns while it may still be
                // running and its exceptions do not reach the caller.
                _ = result.CleanUpAsync();
            }
            
            return result;
        }

        public static SydenorCacheBuilder<T> GetBuilder(string name, Func<SydenorCacheSetup, BaseCacheItemProvider<T>> itemProviderCreator)
        {
            return new SydenorCacheBuilder<T>(new SydenorCacheSetup()
            {
                Name = name
            }, itemProviderCreator);
        }
    }
}
