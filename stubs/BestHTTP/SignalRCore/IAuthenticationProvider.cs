// Stand-in for BestHTTP's SignalR Core IAuthenticationProvider: gets credentials before connecting and puts them on the requests.
using System;

namespace BestHTTP.SignalRCore
{
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// True when StartAuthentication must succeed before the connection is negotiated.
        /// </summary>
        bool IsPreAuthRequired { get; }

        event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;

        event OnAuthenticationFailedDelegate OnAuthenticationFailed;

        void StartAuthentication();

        void PrepareRequest(HTTPRequest request);

        Uri PrepareUri(Uri uri);

        void Cancel();
    }
}
