using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Avatar
{
    /// <summary>
    /// A round user picture: loaded from Url through the media cache, or one of the resource icons
    /// (ghost riders, Strava KOM/QOM/PR). Border and background are those of the view.
    /// </summary>
    public class AvatarView : UIView
    {
        public enum IconType
        {
            Ghost,
            StravaKom,
            StravaQom,
            StravaPr
        }

        private const string IconsPath = "Images/Avatars/";

        private UICachedImageView image;

        public string Url
        {
            get => image.Url;
            set => image.Url = value;
        }

        public void SetResourceIcon(IconType icon)
        {
            // A later Url of the same value must load again, so the cached URL is forgotten.
            image.Url = null;
            image.Sprite = Resources.Load<Sprite>(IconsPath + icon);
        }

        protected override void Initialize()
        {
            base.Initialize();
            MaskChildren = true;
            image = Create<UICachedImageView>(transform, "image");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            SetCornerRadius(Mathf.Min(Width, Height) / 2f);
            image.Size = Size;
            image.SetCornerRadius(Mathf.Min(Width, Height) / 2f);
        }
    }
}
