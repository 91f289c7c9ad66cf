// Stand-in for Firebase's FirebaseApp: the app whose sign-in service (Firebase.Auth) is the servers'
// stand-in, found at ServiceUrl.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        private FirebaseApp()
        {
        }

        /// <summary>
        /// Base URL of the servers' stand-in, whose sign-in service answers under "firebase/" below
        /// it: the program's AppConfig.ApiGatewayUrl (the ini key ApiGatewayUrl). The Player and the
        /// tests set it before the first sign-in; while it is null every sign-in fails.
        /// </summary>
        public static Uri ServiceUrl { get; set; }

        /// <summary>
        /// The options name the app at the real service; the stand-in needs none of them.
        /// </summary>
        public static FirebaseApp Create(AppOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            return new FirebaseApp();
        }

        /// <summary>
        /// Nothing to install on this player: always Available.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
