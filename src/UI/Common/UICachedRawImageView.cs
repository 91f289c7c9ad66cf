/*
 * The raw-texture version of the cached image view. Url pulls bytes from MediaCache, and
 * ItemRefreshed pushes newer bytes for the same URL. LoadUrlData decodes them into Texture, sets
 * IsLoaded and raises Loaded. The refresh handler is added in Initialize and removed in OnDestroy.
 */
using System;
using Sydenor.Backend.Http;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Common
{
    public class UICachedRawImageView : UIRawImageView
    {
        public Action Loaded;

        public bool IsLoaded { get; private set; }

        private string url;

        public string Url
        {
            get => url;
            set
            {
                // Assigning the same URL again does not trigger a reload.
                if (url == value)
                    return;

                url = value;
                ReloadUrl();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            IsLoaded = false;

            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnDestroy()
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;

            base.OnDestroy();
        }

        void LoadUrlData(byte[] data)
        {
            var texture = PeldaRia.Utils.UIUtils.CreateTexture(data);
            if (texture == null)
                return;

            // When a texture is replaced, it is destroyed only if its instance ID is negative.
            if (Texture != null &&
                Texture.GetInstanceID() < 0)
            {
                Destroy(Texture);
            }

            Texture = texture;

            IsLoaded = true;

            Loaded?.Invoke();
        }

        void ReloadUrl()
        {
            // IsLoaded is cleared before the lookup so that it stays false if decoding fails or
            // the URL is empty.
            IsLoaded = false;

            if (string.IsNullOrEmpty(url))
                return;

            byte[] data = MediaCache.Get(this.Url);
            LoadUrlData(data);
        }

        void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            if (e.Url != this.Url)
                return;

            this.LoadUrlData(e.Data);
        }
    }
}
