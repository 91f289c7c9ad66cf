/*
 * Common base for screens. Each screen gets a display name that defaults to its concrete class
 * name, a user manager fetched from the IoC container on Awake, and overridable defaults for home
 * navigation, scale and orientation.
 */
using System.Diagnostics.CodeAnalysis;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Screens
{
    [SuppressMessage("Usage", "NotImplementedInterfaceFeatureInspection")]
    public class BaseScreen : UIScreen
    {
        private string displayName = string.Empty;
        
        #region ScreenComponent

        public virtual string DisplayName
        {
            get => displayName;
            set => displayName = value;
        }

        #endregion

        protected override void Awake()
        {
            base.Awake();
            // GetType gives the runtime subclass, so a screen that never sets DisplayName shows
            // its own class name.
            DisplayName = GetType().Name;
            userManager = IoC.Get<IUserManager>(null);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        [UsedImplicitly]
        public virtual bool NavigateToHome => false;

        public virtual float ScreenScale => 1f;
        
        /// <summary>
        /// Gets the screen orientation. Override this property to use another orientation.
        /// </summary>
        public virtual ScreenOrientation Orientation => ScreenOrientation.LandscapeLeft;

        private IUserManager userManager;
        
        /// <summary>
        /// Reads the settings from the user manager on every access, which works only after Awake
        /// has stored the manager.
        /// </summary>
        protected UserSettingsData UserSettings => userManager.GetSettings();
    }
}
