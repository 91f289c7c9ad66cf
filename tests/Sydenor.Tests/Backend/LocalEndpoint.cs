/*
 * Serves canned HTTP answers on a loopback port for tests. The constructor picks a free port,
 * starts an HttpListener on it and leaves a background loop running. Answer enqueues status and
 * body pairs that the loop hands out first in, first out, one per request, and Requests counts
 * every request accepted. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// A throwaway HTTP endpoint on 127.0.0.1 that gives the queued answers in turn (then 200 with
    /// "{}") and counts the requests.
    /// </summary>
    internal sealed class LocalEndpoint : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentQueue<Tuple<int, string>> answers = new ConcurrentQueue<Tuple<int, string>>();
        /// <summary>
        /// The serving loop updates this on a pool thread and tests read it on another, hence
        /// Interlocked on one side and Volatile on the other.
        /// </summary>
        private int requests;

        public LocalEndpoint()
        {
            // HttpListener accepts a prefix only if it ends with a slash, which the trailing "/"
            // supplies.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The loop's task is discarded on purpose; it returns once Dispose closes the
            // listener.
            _ = Task.Run(ServeAsync);
        }

        public string Url { get; }

        public int Requests
        {
            get { return Volatile.Read(ref requests); }
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port. Reading it back and stopping the probe
            // leaves that port for the caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Answer(int status, string body = "")
        {
            answers.Enqueue(Tuple.Create(status, body));
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes the pending GetContextAsync throw. The filter
                    // below swallows only that case, so other failures still fault the loop's
                    // task.
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Interlocked.Increment(ref requests);
                Tuple<int, string> answer;
                // When nothing is queued, for example when there are more requests than Answer
                // calls, the reply is 200 with an empty JSON object.
                if (!answers.TryDequeue(out answer))
                {
                    answer = Tuple.Create(200, "{}");
                }
                byte[] body = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = "application/json";
                // The length is counted in UTF-8 bytes, not characters, so a body with non-ASCII
                // text still matches its header.
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
