// Part of the servers' stand-in: the server time that NtpSynchronizer asks for, SNTP over UDP.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Server
{
    /// <summary>
    /// Answers SNTP client requests (RFC 4330) on a UDP port of 127.0.0.1 - the HTTP port's
    /// number, because the client asks the authority of AppConfig.ApiUrl - with this machine's
    /// clock as a stratum 1 server.
    /// </summary>
    public sealed class SntpServer : IDisposable
    {
        private const int PacketLength = 48;
        private static readonly DateTime Era = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly UdpClient udp;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public SntpServer(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            _ = AnswerAsync();
        }

        private async Task AnswerAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try
                {
                    request = await udp.ReceiveAsync(stop.Token);
                }
                catch (Exception) when (stop.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                DateTime received = DateTime.UtcNow;
                if (request.Buffer.Length < PacketLength || (request.Buffer[0] & 0x07) != 3)
                {
                    continue;
                }
                // The reply always carries version 4 and a poll of 0, whereas RFC 4330 has a
                // unicast server copy the version and poll fields of the request into its reply.
                var answer = new byte[PacketLength];
                // Leap indicator 0, version 4, mode 4 (server); stratum 1; reference "LOCL".
                answer[0] = 0x24;
                answer[1] = 1;
                answer[12] = (byte)'L';
                answer[13] = (byte)'O';
                answer[14] = (byte)'C';
                answer[15] = (byte)'L';
                Array.Copy(request.Buffer, 40, answer, 24, 8);
                WriteTimestamp(answer, 16, received);
                WriteTimestamp(answer, 32, received);
                WriteTimestamp(answer, 40, DateTime.UtcNow);
                try
                {
                    await udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
                }
                catch (SocketException)
                {
                }
            }
        }

        private static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
        {
            double seconds = (utc - Era).TotalSeconds;
            uint whole = (uint)Math.Floor(seconds);
            uint fraction = (uint)((seconds - Math.Floor(seconds)) * 4294967296.0);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset), whole);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset + 4), fraction);
        }

        public void Dispose()
        {
            stop.Cancel();
            udp.Dispose();
        }
    }
}
