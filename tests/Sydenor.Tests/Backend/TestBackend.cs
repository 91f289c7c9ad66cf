using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// The backend as the program starts it: AppBootstrapper's container with every configurer
    /// configured and started, in a fresh container that IoC points at: each call is a new start
    /// of the app.
    /// </summary>
    internal static class TestBackend
    {
        public static SimpleContainer Start()
        {
            return Start(out _);
        }

        public static SimpleContainer Start(out AppBootstrapper bootstrapper)
        {
            AppBootstrapper.SystemConfig();
            var started = new StartedBootstrapper();
            started.Initialize();
            bootstrapper = started;
            return started.StartedContainer;
        }

        /// <summary>
        /// Logs in with email and password through the started LoginManager, which configures and
        /// initialises the user's services in UserContainer; returns the user.
        /// </summary>
        public static async Task<UserData> SignInAsync(SimpleContainer container, string email, string password)
        {
            LoggedUserInfo info = await container.GetInstance<ILoginManager>().LoginByPassword(email, password, false);
            return info.Data;
        }

        private sealed class StartedBootstrapper : AppBootstrapper
        {
            public SimpleContainer StartedContainer => Container;
        }
    }
}
