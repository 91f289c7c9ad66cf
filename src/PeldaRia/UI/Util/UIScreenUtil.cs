using PeldaRia.Configurations;
using UnityEngine;

namespace PeldaRia.UI.Util
{
    public static class UIScreenUtil
    {
        /// <summary>
        /// The UI layout family of the platform the app runs on: Apple TV, phones and tablets, or
        /// desktop for every other platform.
        /// </summary>
        public static PlatformType Platform()
        {
            switch (BuildConfig.GetInstance().Platform)
            {
                case RuntimePlatform.tvOS:
                    return PlatformType.TvOS;
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    return PlatformType.Mobile;
                default:
                    return PlatformType.Desktop;
            }
        }
    }
}
