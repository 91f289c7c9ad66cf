/*
 * Plays a shared click sound on an AudioSource that Start adds at half volume. Update plays it on
 * Submit or Cancel presses, and other code can call PlayClick directly. Every play re-reads
 * SoundsEnabled from the saved settings.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Sounds
{
    public class SoundsController : MonoBehaviour
    {
        /// <summary>
        /// The clip is loaded from Resources on first use and then shared by every instance.
        /// </summary>
        private static readonly Lazy<AudioClip> clickClip = new Lazy<AudioClip>(() => Resources.Load<AudioClip>("Sounds/multimedia_click"));
        private AudioSource audioSource;

        private AppSettingsManager appSettingsManager;
        
        private void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.volume = 0.5f;
            audioSource.playOnAwake = false;
            appSettingsManager = IoC.Get<AppSettingsManager>();
            
            // SetEnabled switches the MonoBehaviour itself, so with sounds off Update stops
            // polling input. PlayClick still checks the setting on its own.
            SetEnabled(appSettingsManager.Load().SoundsEnabled);
        }

        private void Update()
        {
            if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel"))
            {
                PlayClick();
            }
        }

        public void PlayClick()
        {
            // Skips while a click is still playing, so rapid presses do not restart the clip.
            if (gameObject.activeSelf && !audioSource.isPlaying && AllowsClickSound)
            {
                audioSource.clip = clickClip.Value;
                audioSource.Play();
            }
        }

        public bool AllowsClickSound => appSettingsManager.Load().SoundsEnabled;

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }
    }
}
