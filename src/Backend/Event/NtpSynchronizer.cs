using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Asks an NTP server how far its clock is from this machine's, by SNTP (RFC 4330) over UDP:
    /// a 48-byte request (version 4, client mode, transmit timestamp set) answered by a 48-byte
    /// server-mode packet whose originate timestamp echoes that transmit timestamp. The server is
    /// "host" or "host:port"; without a port, 123 is used. Finished reports the offset to add to
    /// DateTime.UtcNow, or TimeSpan.MaxValue when no valid answer came; it is raised once, on a
    /// pool thread, unless Stop came first.
    /// </summary>
    public class NtpSynchronizer
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(NtpSynchronizer));

        private const int DefaultPort = 123;
        private const int PacketLength = 48;
        private const int OriginateTimestampOffset = 24;
        private const int ReceiveTimestampOffset = 32;
        private const int TransmitTimestampOffset = 40;

        /// <summary>
        /// Requests sent in all when retrying, each waiting AnswerTimeout for its answer.
        /// </summary>
        private const int RetryAttempts = 3;

        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(3);
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string host;
        private readonly int port;
        private readonly bool retry;
        private CancellationTokenSource cancellation;

        public event EventHandler<TimeSpan> Finished;

        /// <param name="server">"host" or "host:port" of the NTP server</param>
        /// <param name="retry">true asks again, up to three times in all, when no valid answer
        /// comes</param>
        public NtpSynchronizer(string server, bool retry)
        {
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate("ntp://" + server, UriKind.Absolute, out var uri))
            {
                throw new ArgumentException($"Not an NTP server: {server}", nameof(server));
            }

            host = uri.DnsSafeHost;
            port = uri.Port > 0 ? uri.Port : DefaultPort;
            this.retry = retry;
        }

        /// <summary>
        /// Starts asking; a second call does nothing.
        /// </summary>
        public void Start()
        {
            if (cancellation != null)
            {
                return;
            }

            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Task.Run(() => RunAsync(token));
        }

        /// <summary>
        /// Stops asking; Finished is not raised after this.
        /// </summary>
        public void Stop()
        {
            cancellation?.Cancel();
        }

        private async Task RunAsync(CancellationToken token)
        {
            var offset = TimeSpan.MaxValue;
            var attempts = retry ? RetryAttempts : 1;
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                try
                {
                    offset = await QueryOffsetAsync(token);
                    log.Info($"NTP server {host}:{port} time offset: {offset}");
                    break;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    log.Warn(e, $"NTP server {host}:{port} gave no valid answer (attempt {attempt}/{attempts}): {e.Message}");
                }
            }

            if (!token.IsCancellationRequested)
            {
                Finished?.Invoke(this, offset);
            }
        }

        private async Task<TimeSpan> QueryOffsetAsync(CancellationToken token)
        {
            var address = (await Dns.GetHostAddressesAsync(host, token)).First();
            using (var udp = new UdpClient(address.AddressFamily))
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                udp.Connect(address, port);

                var request = new byte[PacketLength];
                // Leap indicator 0, version 4, mode 3 (client).
                request[0] = 0x23;
                var sentUtc = DateTime.UtcNow;
                WriteTimestamp(request, TransmitTimestampOffset, sentUtc);
                await udp.SendAsync(request, token);

                timeout.CancelAfter(AnswerTimeout);
                UdpReceiveResult result;
                try
                {
                    result = await udp.ReceiveAsync(timeout.Token);
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    throw new TimeoutException($"No answer within {AnswerTimeout.TotalSeconds} s");
                }

                var receivedUtc = DateTime.UtcNow;
                var answer = result.Buffer;
                if (answer.Length < PacketLength)
                {
                    throw new InvalidOperationException($"Answer of {answer.Length} bytes is too short");
                }

                if ((answer[0] & 0x07) != 4 || answer[1] == 0)
                {
                    throw new InvalidOperationException($"Not a server answer (mode {answer[0] & 0x07}, stratum {answer[1]})");
                }

                for (int i = 0; i < 8; i++)
                {
                    if (answer[OriginateTimestampOffset + i] != request[TransmitTimestampOffset + i])
                    {
                        throw new InvalidOperationException("Answer is not for this request");
                    }
                }

                var serverReceivedUtc = ReadTimestamp(answer, ReceiveTimestampOffset);
                var serverSentUtc = ReadTimestamp(answer, TransmitTimestampOffset);
                // ((T2 - T1) + (T3 - T4)) / 2: the network delay cancels out when it is the same
                // both ways.
                return TimeSpan.FromTicks(((serverReceivedUtc - sentUtc).Ticks + (serverSentUtc - receivedUtc).Ticks) / 2);
            }
        }

        /// <summary>
        /// NTP timestamp: big-endian seconds since 1900 and the fraction of a second in 1/2^32.
        /// </summary>
        private static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
        {
            var ticks = (utc - NtpEpoch).Ticks;
            var seconds = (ulong) (ticks / TimeSpan.TicksPerSecond);
            var fraction = (ulong) (ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond;
            var value = (seconds << 32) | fraction;
            for (int i = 7; i >= 0; i--)
            {
                packet[offset + i] = (byte) value;
                value >>= 8;
            }
        }

        private static DateTime ReadTimestamp(byte[] packet, int offset)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
            {
                value = (value << 8) | packet[offset + i];
            }

            var seconds = value >> 32;
            var fraction = value & 0xFFFFFFFFUL;
            var ticks = (long) seconds * TimeSpan.TicksPerSecond + (long) (fraction * TimeSpan.TicksPerSecond >> 32);
            return NtpEpoch.AddTicks(ticks);
        }
    }
}
