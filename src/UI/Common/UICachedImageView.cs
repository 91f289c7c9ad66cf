/*
 * Shows an image that MediaCache holds under a URL, and replaces it when the cache reports new
 * data for that URL. Setting Url reads the cache at once. Later data comes from ItemRefreshed,
 * which is subscribed in Initialize and removed in OnDestroy. Both routes go through LoadUrlData,
 * which swaps the sprite, sets IsLoaded and raises Loaded.
 */
using System;
using Sydenor.Backend.Http;
using PeldaRia.UI;
using PeldaRia.Utils;

namespace Sydenor.UI.Common
{
    public class UICachedImageView : UIImageView
    {
        public Action Loaded;

        public bool IsLoaded { get; private set; }

        private string url;

        public string Url
        {
            get => url;
            set
            {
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
            var sprite = PeldaRia.Utils.UIUtils.CreateSprite(data);
            // Data that cannot be decoded leaves the current sprite and IsLoaded as they were.
            if (sprite == null)
                return;

            // The old texture is destroyed only when its instance ID is negative. This happens
            // before the new sprite is assigned, while the old one can still be reached.
            if (this.Sprite != null &&
                this.Sprite.texture != null &&
                this.Sprite.texture.GetInstanceID() < 0)
            {
                Destroy(this.Sprite.texture);
            }

            Sprite = sprite;

            IsLoaded = true;

            Loaded?.Invoke();
        }

        void ReloadUrl()
        {
            IsLoaded = false;

            // An empty URL keeps the sprite already shown but reports it as not loaded.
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
