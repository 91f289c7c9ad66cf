// Stands in for the ANT USB stick library (ANT_Managed_Library): the simulated radio that carries the devices' broadcasts to the open channels.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ANT_Managed_Library
{
    /// <summary>
    /// One background thread: every AntStandIn.MessagePeriod each device in range sends one page,
    /// which every open channel that hears it receives. A paired channel whose device left the
    /// range gets EVENT_RX_FAIL_GO_TO_SEARCH once and searches again. Handlers run outside the
    /// lock, so they may send data back.
    /// </summary>
    internal static class AntRadio
    {
        internal static readonly object Sync = new object();

        private static readonly List<ANT_Channel> channels = new List<ANT_Channel>();
        private static Thread thread;

        internal static void ChannelOpened(ANT_Channel channel)
        {
            lock (Sync)
            {
                if (!channels.Contains(channel))
                {
                    channels.Add(channel);
                }

                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true, Name = "ANT stand-in radio" };
                    thread.Start();
                }
            }
        }

        private static void Run()
        {
            while (true)
            {
                var period = AntStandIn.MessagePeriod;
                Thread.Sleep(period);
                Tick(period.TotalSeconds);
            }
        }

        private static void Tick(double seconds)
        {
            var deliveries = new List<(ANT_Channel channel, SimulatedAntDevice device, byte[] page)>();
            var lost = new List<ANT_Channel>();

            lock (Sync)
            {
                channels.RemoveAll(c => !c.Open);

                foreach (var channel in channels)
                {
                    if (!channel.Scanning && channel.TrackedDevice != null && !channel.TrackedDevice.InRange)
                    {
                        channel.TrackedDevice = null;
                        lost.Add(channel);
                    }
                }

                foreach (var device in AntStandIn.Devices)
                {
                    device.Advance(seconds);
                    if (!device.InRange)
                    {
                        continue;
                    }

                    byte[] page = null;
                    foreach (var channel in channels)
                    {
                        if (!channel.Hears(device))
                        {
                            continue;
                        }

                        if (!channel.Scanning && channel.TrackedDevice == null)
                        {
                            channel.TrackedDevice = device;
                        }

                        page = page ?? device.NextPage();
                        deliveries.Add((channel, device, page));
                    }
                }
            }

            foreach (var channel in lost)
            {
                channel.RaiseEvent(ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08);
            }

            foreach (var delivery in deliveries)
            {
                delivery.channel.RaiseData(delivery.device, delivery.page);
            }
        }
    }
}
