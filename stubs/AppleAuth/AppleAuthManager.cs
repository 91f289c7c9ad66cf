// Stand-in for the Sign in with Apple plugin's AppleAuthManager: Apple's sign-in exists only on
// Apple platforms, so on this (Windows) player it reports itself unsupported; and no Apple service
// answers the stand-in, so every login fails.
using System;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using UnityEngine;

namespace AppleAuth
{
    public class AppleAuthManager : IAppleAuthManager
    {
        private const string NoService = "Sign in with Apple is not available on this player";

        public AppleAuthManager(PayloadDeserializer payloadDeserializer)
        {
            if (payloadDeserializer == null)
            {
                throw new ArgumentNullException(nameof(payloadDeserializer));
            }
        }

        /// <summary>
        /// True only on the Apple players (iOS, tvOS, macOS).
        /// </summary>
        public static bool IsCurrentPlatformSupported
        {
            get
            {
                RuntimePlatform platform = Application.platform;
                return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.tvOS || platform == RuntimePlatform.OSXPlayer;
            }
        }

        /// <summary>
        /// No Apple service answers here: the error callback runs before the call returns.
        /// </summary>
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback)
        {
            errorCallback?.Invoke(new AppleError((int)AuthorizationErrorCode.Failed, NoService));
        }

        /// <summary>
        /// Callbacks run at once, so there is nothing queued to hand out.
        /// </summary>
        public void Update()
        {
        }
    }
}
