// Stand-in for the Facebook SDK's ILoginResult: the outcome of FB.LogInWithReadPermissions.
namespace Facebook.Unity
{
    public interface ILoginResult
    {
        bool Cancelled { get; }

        /// <summary>
        /// Null or empty when the login went through.
        /// </summary>
        string Error { get; }

        AccessToken AccessToken { get; }
    }
}
