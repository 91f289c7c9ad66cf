// Stand-in for the Facebook SDK's AccessToken: the token of a Facebook login.
namespace Facebook.Unity
{
    public class AccessToken
    {
        public string TokenString { get; }
    }
}
