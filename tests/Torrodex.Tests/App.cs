using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Torrodex.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrodex.Tests
{
    /// <summary>
    /// The program as a user starts it after a run with "stay logged in": Core, its client and
    /// Login, which logs in by itself and connects to a peer in the server's place.
    /// </summary>
    public class App : IDisposable
    {
        public readonly bool loginShown;
        public readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient server;
        private NetworkStream stream;

        public App()
        {
            listener.Start();
            // What an earlier run left behind: it logged in and ticked "stay logged in".
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "data"));
            Me.setCredentials(1, "alice", "secret");
            Me.setAutologin(true);

            Core core = new Core();
            // Mono's settings under the test host don't read the test's App.config, so the peer's
            // address on this machine is set here.
            Client.instance.ip = "127.0.0.1";
            Client.instance.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            core.Show();
            loginShown = Core.login != null && Core.login.Visible;

            Wait(() => listener.Pending());
            server = listener.AcceptTcpClient();
            stream = server.GetStream();
            stream.ReadTimeout = 5000;
            Wait(() => Core.window != null);
        }

        /// <summary>Pumps the main thread as Core's timer would until done is true.</summary>
        public static void Wait(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > 10)
                {
                    throw new TimeoutException();
                }
                Application.DoEvents();
                ThreadManager.UpdateMain();
                Thread.Sleep(10);
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Sends a packet as the server does: its fields, then the length in front.</summary>
        public void Send(ServerPackets id, Action<Packet> write, int split = 0)
        {
            using (Packet packet = new Packet((int)id))
            {
                write(packet);
                packet.WriteLength();
                byte[] bytes = packet.ToArray();
                stream.Write(bytes, 0, split > 0 ? split : bytes.Length);
                if (split > 0)
                {
                    Thread.Sleep(200);
                    stream.Write(bytes, split, bytes.Length - split);
                }
            }
        }

        /// <summary>Reads the next packet the client sent and checks its id.</summary>
        public Packet Receive(ClientPackets id)
        {
            byte[] length = Read(4);
            Packet packet = new Packet(Read(BitConverter.ToInt32(length, 0)));
            Assert.Equal(id, (ClientPackets)packet.ReadInt());
            return packet;
        }

        public bool Quiet()
        {
            Thread.Sleep(300);
            return !stream.DataAvailable;
        }

        private byte[] Read(int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                read += stream.Read(bytes, read, count - read);
            }
            return bytes;
        }

        public static void WriteSong(Packet packet, int id, string title, string url, int duration)
        {
            packet.Write(id);
            packet.Write(title);
            packet.Write("Tester");
            packet.Write(duration);
            packet.Write(url);
        }

        public static void WriteUser(Packet packet, int id, string username, bool online)
        {
            packet.Write(id);
            packet.Write(username);
            packet.Write(online);
        }

        public static string SongUrl()
        {
            string songs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "songs");
            return new Uri(Directory.GetFiles(songs, "*.mp3").First()).AbsoluteUri;
        }

        public void Dispose()
        {
            server.Close();
            listener.Stop();
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<App> { }
}
