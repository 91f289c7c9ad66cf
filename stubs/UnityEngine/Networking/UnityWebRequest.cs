// Stand-in for the Unity engine's UnityWebRequest: URL escaping.
using System.Text;
using System.Web;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public static string UnEscapeURL(string s, Encoding e)
        {
            return HttpUtility.UrlDecode(s, e);
        }
    }
}
