/*
 * Shared base for Facebook providers: one TaskCompletionSource per instance, completed through
 * SetResult, which subclasses override to add cleanup before completing it.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Login.AuthProvider.Facebook
{
    public class BaseFacebookAuthProvider
    {
        protected TaskCompletionSource<FacebookAuthResult> Result { get; }

        public BaseFacebookAuthProvider()
        {
            Result = new TaskCompletionSource<FacebookAuthResult>();
        }

        protected virtual void SetResult(FacebookAuthResult authResult)
        {
            Result.SetResult(authResult);
        }
    }
}
