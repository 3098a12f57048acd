using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using LanvonexUniversalLib.Logging;
using UI = Torrodex.UI;

/// <summary>
/// Holds the single connection to the server: a TCP channel for framed packets, a UDP endpoint, and
/// the table that maps server packet ids to handlers.
/// </summary>
public class Client
{
    public static Client instance;
    public static int dataBufferSize = 4096;

    public string ip = Torrodex.Properties.Settings.Default.ServerIP;
    public int port = 26950;
    public int myId = 0;
    public TCP tcp;
    public UDP udp;

    private delegate void PacketHandler(Packet _packet);
    private static Dictionary<int, PacketHandler> packetHandlers;


    private bool isConnected = false;

    public event EventHandler OnConnected;


    public Client()
    {
        // The first Client becomes the static instance that TCP, UDP and the handlers reach. A
        // later one is only logged; it still builds its own sockets, but callbacks keep using the
        // first.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Log.Info("Instance already exists, destroying object!");
        }

        // UDP's constructor reads Client.instance.ip, so instance must be set before Start runs.
        Start();
    }

    void Start()
    {
        tcp = new TCP();
        udp = new UDP();
    }
    public void ConnectToServer()
    {
        // The handler table is built before connecting, so packets from the first read find their
        // handlers.
        InitializeClientData();
        Log.Info("IP:" + ip);
        tcp.Connect(); // Connect tcp, udp gets connected once tcp is done
    }
    /// <summary>
    /// Waits 500 ms, then starts a fresh TCP attempt. Does nothing while connected.
    /// </summary>
    public async void Reconnect()
    {
        if (!isConnected)
        {
            await Task.Delay(500);
            tcp.Connect();
        }
    }
    public void Disconnect()
    {
        // The disconnect packet is queued while the stream is still open, then the socket is
        // closed. The flag is cleared first, so a second call does nothing.
        if (isConnected)
        {
            ClientSend.Disconnect();
            isConnected = false;
            tcp.socket.Close();
            udp.socket?.Close();
            Log.Info("Disconnected from server.");
        }
    }

    /// <summary>Initializes all necessary client data.</summary>
    private void InitializeClientData()
    {
        // Keys are the ServerPackets ids the server writes at the front of each packet. An id not
        // listed here is logged and dropped.
        packetHandlers = new Dictionary<int, PacketHandler>()
        {
            { (int)ServerPackets.welcome, ClientHandle.welcome },
            { (int)ServerPackets.sendsearchqueerryresut, ClientHandle.receivesearchqueerryresut },
            { (int)ServerPackets.playsong, ClientHandle.playSong },
            { (int)ServerPackets.sendsongdata, ClientHandle.receiveSongData },
            { (int)ServerPackets.partyupdated, ClientHandle.receivePartyUpdated },
            { (int)ServerPackets.partycreated, ClientHandle.receivePartyCreated },
            { (int)ServerPackets.partyjoined, ClientHandle.receivedPartyJoined },
            { (int)ServerPackets.partyleft, ClientHandle.receivedPartyLeft },
            { (int)ServerPackets.partysongupdate, ClientHandle.receivePartySongUpdate },
            { (int)ServerPackets.partycueupdate, ClientHandle.receivePartyCueUpdate },
            { (int)ServerPackets.play, ClientHandle.receivedPlay },
            { (int)ServerPackets.pause, ClientHandle.receivedPause },
            { (int)ServerPackets.updatefrienlist, ClientHandle.receiveupdatefriendlist },
            { (int)ServerPackets.addFriendResult, ClientHandle.receiveAddFriendResult },
            { (int)ServerPackets.invitetoparty, ClientHandle.receiveInviteToParty},


        };
        Log.Info("Initialized packets " + packetHandlers.Values.Count);
    }

    public class TCP
    {
        public TcpClient socket;

        private NetworkStream stream;
        private Packet receivedData;
        private byte[] receiveBuffer;

        /// <summary>Attempts to connect to the server via TCP.</summary>
        public void Connect()
        {
            // A new TcpClient is made on every attempt, because a closed or failed one can't
            // connect again.
            socket = new TcpClient
            {
                ReceiveBufferSize = dataBufferSize,
                SendBufferSize = dataBufferSize
            };

            receiveBuffer = new byte[dataBufferSize];
            socket.BeginConnect(Client.instance.ip, Client.instance.port, ConnectCallback, socket);
        }

        /// <summary>Initializes the newly connected client's TCP-related info.</summary>
        private void ConnectCallback(IAsyncResult _result)
        {
            try
            {
                // EndConnect throws when the connect failed. Retry runs the whole ConnectToServer
                // again, handler table included. Cancel exits the application.
                socket.EndConnect(_result);
            }
            catch (Exception e)
            {
                Log.Error("[Client] - Exeption: \n" + e.Message);
                DialogResult result = MessageBox.Show("Galmeno couldnt conenct to any server!", "Connection Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand);

                if (result == DialogResult.Retry)
                {
                    socket.Close();
                    UI.Core.instance.client.ConnectToServer();
                }

                if (result == DialogResult.Cancel)
                {
                    Application.Exit();
                }
            }

            // After a failed attempt the socket is not connected, so the method returns here and
            // no read is started.
            if (!socket.Connected)
            {
                Log.Error("Socket Connection Failed (002)");
                return;
            }
            else
            {
                Log.Info("Socket Connected");
                // Runs on the connect callback thread. Subscribers still see isConnected as false.
                Client.instance.OnConnected(this, new EventArgs());
                Client.instance.isConnected = true;
            }

            stream = socket.GetStream();

            // A fresh Packet per connection, so bytes from an earlier connection never join new
            // ones.
            receivedData = new Packet();

            stream.BeginRead(receiveBuffer, 0, dataBufferSize, ReceiveCallback, null);
        }

        /// <summary>Sends data to the client via TCP.</summary>
        /// <param name="_packet">The packet to send.</param>
        public void SendData(Packet _packet)
        {
            try
            {
                if (socket != null)
                {
                    // Fire-and-forget write. The packet must already carry its length prefix,
                    // which ClientSend adds.
                    stream.BeginWrite(_packet.ToArray(), 0, _packet.Length(), null, null); // Send data to server
                }
            }
            catch (Exception _ex)
            {
                Log.Error($"Error sending data to server via TCP: {_ex}");
            }
        }

        /// <summary>Reads incoming data from the stream.</summary>
        private void ReceiveCallback(IAsyncResult _result)
        {
            try
            {
                int _byteLength = stream.EndRead(_result);
                // A zero-byte read means the server closed the connection.
                if (_byteLength <= 0)
                {
                    Client.instance.Disconnect();
                    return;
                }

                // Copied out, because receiveBuffer is refilled by the next BeginRead.
                byte[] _data = new byte[_byteLength];
                Array.Copy(receiveBuffer, _data, _byteLength);

                // Write bytes to data variable
                receivedData.Reset(HandleData(_data));
                // The next read starts only after this chunk is handled, which keeps packets in
                // arrival order.
                stream.BeginRead(receiveBuffer, 0, dataBufferSize, ReceiveCallback, null);
            }
            catch
            {
                // Any exception, including a read on a closed stream, tears the connection down.
                Disconnect();
            }
        }

        /// <summary>
        /// Each packet is a 4-byte length followed by that many bytes. Example: 12 bytes holding
        /// length 8 and 8 body bytes dispatch one packet and return true. If only 6 of those 8 body
        /// bytes have arrived, nothing is dispatched and it returns false. With fewer than 4 unread
        /// bytes the length stays 0 and it returns true.
        /// </summary>
        private bool HandleData(byte[] _data)
        {
            int _packetLength = 0;

            receivedData.SetBytes(_data);

            if (receivedData.UnreadLength() >= 4)
            {
                // If client's received data contains a packet
                _packetLength = receivedData.ReadInt();
                if (_packetLength <= 0)
                {
                    // If packet contains no data
                    return true; // Reset receivedData instance to allow it to be reused
                }
            }

            while (_packetLength > 0 && _packetLength <= receivedData.UnreadLength())
            {
                // While packet contains data AND packet data length doesn't exceed the length of the packet we're reading
                byte[] _packetBytes = receivedData.ReadBytes(_packetLength);
                // Handlers touch forms, so they are queued to the main thread. _packetBytes is a
                // separate array, so later reads don't change it.
                ThreadManager.QueExecuteOnMainThread(() =>
                {
                    using (Packet _packet = new Packet(_packetBytes))
                    {
                        int _packetId = _packet.ReadInt();
                        if (!packetHandlers.TryGetValue(_packetId, out PacketHandler _handler))
                        {
                            Log.Error("PacketId has no registered handler packetId("+_packetId+")");
                            return;
                        }
                        _handler(_packet); // Call appropriate method to handle the packet
                    }
                });

                _packetLength = 0; // Reset packet length
                if (receivedData.UnreadLength() >= 4)
                {
                    // If client's received data contains another packet
                    _packetLength = receivedData.ReadInt();
                    if (_packetLength <= 0)
                    {
                        // If packet contains no data
                        return true; // Reset receivedData instance to allow it to be reused
                    }
                }
            }

            // A pending length of 1 or less counts as nothing left to wait for.
            if (_packetLength <= 1)
            {
                return true; // Reset receivedData instance to allow it to be reused
            }

            return false;
        }

        /// <summary>Disconnects from the server and cleans up the TCP connection.</summary>
        private void Disconnect()
        {
            Client.instance.Disconnect();

            // After the shared disconnect, fields are cleared. SendData skips while socket is
            // null.
            stream = null;
            receivedData = null;
            receiveBuffer = null;
            socket = null;
        }
    }

    /// <summary>
    /// Every outgoing datagram is prefixed with myId. The remote endpoint is fixed when UDP is
    /// constructed.
    /// </summary>
    public class UDP
    {
        public UdpClient socket;
        public IPEndPoint endPoint;

        public UDP()
        {
            // IPAddress.Parse accepts only a literal address, not a host name, and throws
            // otherwise.
            endPoint = new IPEndPoint(IPAddress.Parse(Client.instance.ip), Client.instance.port);
        }

        /// <summary>Attempts to connect to the server via UDP.</summary>
        /// <param name="_localPort">The port number to bind the UDP socket to.</param>
        public void Connect(int _localPort)
        {
            socket = new UdpClient(_localPort);

            // Connecting fixes the remote endpoint, so BeginSend can be called without one.
            socket.Connect(endPoint);
            socket.BeginReceive(ReceiveCallback, null);

            using (Packet _packet = new Packet())
            {
                // An empty packet goes out, so the first datagram holds only myId.
                SendData(_packet);
            }
        }

        /// <summary>Sends data to the client via UDP.</summary>
        /// <param name="_packet">The packet to send.</param>
        public void SendData(Packet _packet)
        {
            try
            {
                // Through SendUDPData a datagram reads myId, then the length, then the packet id
                // and body.
                _packet.InsertInt(Client.instance.myId); // Insert the client's ID at the start of the packet
                if (socket != null)
                {
                    socket.BeginSend(_packet.ToArray(), _packet.Length(), null, null);
                }
            }
            catch (Exception _ex)
            {
                Log.Error($"Error sending data to server via UDP: {_ex}");
            }
        }

        /// <summary>Receives incoming UDP data.</summary>
        private void ReceiveCallback(IAsyncResult _result)
        {
            try
            {
                byte[] _data = socket.EndReceive(_result, ref endPoint);
                // The next receive is started before handling, so datagrams keep arriving while
                // this one is processed.
                socket.BeginReceive(ReceiveCallback, null);

                // Fewer than 4 bytes can't hold a length prefix and are treated as a lost
                // connection.
                if (_data.Length < 4)
                {
                    Client.instance.Disconnect();
                    return;
                }

                HandleData(_data);
            }
            catch
            {
                Disconnect();
            }
        }

        /// <summary>Prepares received data to be used by the appropriate packet handler methods.</summary>
        /// <param name="_data">The recieved data.</param>
        private void HandleData(byte[] _data)
        {
            using (Packet _packet = new Packet(_data))
            {
                // Each datagram holds one packet. Only the length prefix is stripped here.
                int _packetLength = _packet.ReadInt();
                _data = _packet.ReadBytes(_packetLength);
            }

            ThreadManager.QueExecuteOnMainThread(() =>
            {
                using (Packet _packet = new Packet(_data))
                {
                    int _packetId = _packet.ReadInt();
                    if (!packetHandlers.TryGetValue(_packetId, out PacketHandler _handler))
                    {
                        Log.Error("PacketId has no registered handler packetId(" + _packetId + ")");
                        return;
                    }
                    _handler(_packet); // Call appropriate method to handle the packet
                }
            });
        }

        /// <summary>Disconnects from the server and cleans up the UDP connection.</summary>
        private void Disconnect()
        {
            Client.instance.Disconnect();

            endPoint = null;
            socket = null;
        }
    }
}
