/*
 * Carries messages between the apps as UTF-8 UDP datagrams on the loopback address. This side
 * listens on the FromSdReader port and sends to the FromTm1 port. Both ports come from the config
 * provider when one is set, and from fixed defaults otherwise. Listening begins on a background
 * thread at the first subscription to MessageReceived and runs for the life of the process,
 * handing each parsed message to the subscribers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Configuration;
using Logging;

namespace Evrevex.InterApp
{
    public enum MessageKind { HardKeyPressDetected, ForceTm1Reset, Suspend, PurgeHttpPool, ConnectionAttemptResult, LiveBeat }

    public enum AppKind { SdReader, Tm1 }

    public interface IConfigProvider
    {
        int SettingIntSafe(string key, int defaultValue);
    }

    /// <summary>
    /// The UDP ports on 127.0.0.1 that the apps listen on.
    /// </summary>
    public static class DefaultPorts
    {
        /// <summary>
        /// Must be set before the ports are first read for the config to apply; each read of a port
        /// asks the provider again.
        /// </summary>
        public static IConfigProvider ConfigProvider;

        public static int FromSdReader
        {
            get { return Port(CS.PortFromSdReader, 15001); }
        }

        public static int FromTm1
        {
            get { return Port(CS.PortFromTm1, 15002); }
        }

        private static int Port(string key, int defaultPort)
        {
            // With no provider, FromSdReader is 15001 and FromTm1 is 15002; otherwise the provider
            // is handed that default to fall back on.
            return ConfigProvider == null ? defaultPort : ConfigProvider.SettingIntSafe(key, defaultPort);
        }
    }

    /// <summary>
    /// Messages between the apps, a UDP datagram each: "Kind|App|data".
    /// </summary>
    public static class InterAppCommsHelper
    {
        public static class FromSdReader
        {
            private static readonly Logger Log = LogManager.GetLogger(typeof(FromSdReader));
            private static Action<MessageKind, AppKind, string> _messageReceived;
            private static Thread _listener;

            /// <summary>
            /// Raised on a background thread; listening starts with the first subscription.
            /// </summary>
            public static event Action<MessageKind, AppKind, string> MessageReceived
            {
                add
                {
                    // Log serves as the lock object, so adding handlers, removing them and
                    // starting the listener are serialised, and two racing first subscribers still
                    // start only one thread.
                    lock (Log)
                    {
                        _messageReceived += value;
                        if (_listener == null)
                        {
                            // A background thread doesn't keep the process alive; removing every
                            // handler leaves the thread running.
                            _listener = new Thread(Listen) { IsBackground = true };
                            _listener.Start();
                        }
                    }
                }
                remove
                {
                    lock (Log)
                    {
                        _messageReceived -= value;
                    }
                }
            }

            private static void Listen()
            {
                UdpClient client;
                try
                {
                    client = new UdpClient(new IPEndPoint(IPAddress.Loopback, DefaultPorts.FromSdReader));
                }
                catch (SocketException ex)
                {
                    Log.Error("FAIL listen to the SD reader", ex);
                    // If the port can't be bound, the thread ends; _listener stays set, so a later
                    // subscription doesn't try again.
                    return;
                }
                var from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    string text = Encoding.UTF8.GetString(client.Receive(ref from));
                    try
                    {
                        // The split makes at most three parts, so the data may itself contain '|':
                        // "Suspend|SdReader|a|b" gives Suspend, SdReader and "a|b".
                        string[] parts = text.Split(new[] { '|' }, 3);
                        _messageReceived((MessageKind)Enum.Parse(typeof(MessageKind), parts[0]),
                                         (AppKind)Enum.Parse(typeof(AppKind), parts[1]), parts[2]);
                    }
                    catch (Exception ex)
                    {
                        // A message with an unknown kind or app name, or with fewer than three
                        // parts, is logged and dropped, and the loop goes on receiving. Enum.Parse
                        // here is case-sensitive.
                        Log.Error("Dropped message from the SD reader: " + text, ex);
                    }
                }
            }
        }

        public static class FromTm1Writer
        {
            public static void SendConnectionAttemptResult(bool ok, int size)
            {
                // For ok true and size 512 the datagram is "ConnectionAttemptResult|Tm1|True,512".
                Send(MessageKind.ConnectionAttemptResult, ok + "," + size);
            }

            public static void SendLiveBeat()
            {
                Send(MessageKind.LiveBeat, "");
            }

            private static void Send(MessageKind kind, string data)
            {
                byte[] datagram = Encoding.UTF8.GetBytes(kind + "|" + AppKind.Tm1 + "|" + data);
                // A new client is made for each message and disposed after one send; no reply is
                // awaited.
                using (var client = new UdpClient())
                {
                    client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, DefaultPorts.FromTm1));
                }
            }
        }
    }
}
