// Stand-in for the Facebook SDK's AccessToken: the token of a Facebook login.
namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        public string TokenString { get; }
    }
}
