// Stand-in for the real music server, which is not available here: a small console program that
// serves the MP3s of a folder, keeps parties with a cue and a clock, and friend lists, over the
// client's own TCP packets. Usage: Server.exe [songsFolder] [port]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class Server
{
    public static int port = 26950;
    public static string songsFolder;

    /// <summary>One lock around all of the state below; handlers and the clock run under it.</summary>
    public static readonly object stateLock = new object();
    public static Dictionary<int, Client> clients = new Dictionary<int, Client>();
    public static Dictionary<int, Party> parties = new Dictionary<int, Party>();
    public static List<Song> songs = new List<Song>();
    /// <summary>Friend usernames per username, and every username that has logged in.</summary>
    public static Dictionary<string, List<string>> friends = new Dictionary<string, List<string>>();
    public static HashSet<string> knownUsers = new HashSet<string>();

    private static int nextId = 1;
    private static TcpListener tcpListener;

    public static void Main(string[] args)
    {
        int _port;
        foreach (string _arg in args)
        {
            if (int.TryParse(_arg, out _port)) port = _port;
            else songsFolder = Path.GetFullPath(_arg);
        }
        if (songsFolder == null) songsFolder = FindSongsFolder();
        Directory.CreateDirectory(songsFolder);

        LoadSongs();
        ServerHandle.Initialize();

        tcpListener = new TcpListener(IPAddress.Loopback, port);
        tcpListener.Start();
        tcpListener.BeginAcceptTcpClient(TCPConnectCallback, null);
        Log($"Server started on 127.0.0.1:{port}, {songs.Count} songs from {songsFolder}");

        RunClock();
    }

    /// <summary>stubs/songs, looked for upwards from the exe's folder and from the current folder.</summary>
    private static string FindSongsFolder()
    {
        foreach (string _start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (DirectoryInfo _dir = new DirectoryInfo(_start); _dir != null; _dir = _dir.Parent)
            {
                if (Directory.Exists(Path.Combine(_dir.FullName, "stubs", "songs"))) return Path.Combine(_dir.FullName, "stubs", "songs");
                if (_dir.Name == "stubs" && Directory.Exists(Path.Combine(_dir.FullName, "songs"))) return Path.Combine(_dir.FullName, "songs");
            }
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "songs");
    }

    private static void LoadSongs()
    {
        foreach (string _path in Directory.GetFiles(songsFolder, "*.mp3").OrderBy(_p => _p, StringComparer.Ordinal))
        {
            Song _song = ReadSongFile(_path, songs.Count + 1);
            if (_song == null) continue;
            songs.Add(_song);
            Log($"  song {_song.id}: {_song.author} - {_song.title} ({_song.duration} s)");
        }
    }

    /// <summary>A song from an MP3 file: "Author - Title.mp3" gives both, any other name is the title.
    /// Null when NLayer can't read a duration from it.</summary>
    public static Song ReadSongFile(string _path, int _id)
    {
        int _duration;
        try
        {
            using (NLayer.MpegFile _mpeg = new NLayer.MpegFile(_path))
            {
                _duration = (int)Math.Round(_mpeg.Duration.TotalSeconds);
            }
        }
        catch (Exception _ex)
        {
            Log($"Can't read {_path}: {_ex.Message}");
            return null;
        }
        if (_duration <= 0)
        {
            Log($"Can't read {_path}: no duration");
            return null;
        }

        string _name = Path.GetFileNameWithoutExtension(_path);
        string _author = string.Empty;
        string _title = _name;
        int _dash = _name.IndexOf(" - ", StringComparison.Ordinal);
        if (_dash > 0)
        {
            _author = _name.Substring(0, _dash).Trim();
            _title = _name.Substring(_dash + 3).Trim();
        }
        return new Song(_id, _title, _author, _duration, _path, new Uri(_path).AbsoluteUri);
    }

    public static Song GetSong(int _id)
    {
        return songs.FirstOrDefault(_s => _s.id == _id);
    }

    public static Client GetOnlineUser(string _username)
    {
        return clients.Values.FirstOrDefault(_c => _c.username == _username);
    }

    private static void TCPConnectCallback(IAsyncResult _result)
    {
        TcpClient _socket = tcpListener.EndAcceptTcpClient(_result);
        tcpListener.BeginAcceptTcpClient(TCPConnectCallback, null);

        lock (stateLock)
        {
            Client _client = new Client(nextId++);
            clients.Add(_client.id, _client);
            Log($"Incoming connection from {_socket.Client.RemoteEndPoint} gets id {_client.id}");
            _client.Connect(_socket);
            ServerSend.Welcome(_client, "Welcome to the Torrodex stand-in server!");
        }
    }

    /// <summary>The party clock: every second each playing party moves on and its members get the
    /// song's position; past the end of the song the party goes to the next one in its cue.</summary>
    private static void RunClock()
    {
        Stopwatch _watch = Stopwatch.StartNew();
        while (true)
        {
            Thread.Sleep(1000);
            lock (stateLock)
            {
                double _elapsed = _watch.Elapsed.TotalSeconds;
                _watch.Restart();
                foreach (Party _party in parties.Values.ToList())
                {
                    if (!_party.playing || _party.current == null) continue;
                    _party.second += _elapsed;
                    if (_party.second >= _party.current.duration) NextSong(_party);
                    else ServerSend.PartySongUpdate(_party.members, _party);
                }
            }
        }
    }

    /// <summary>Takes the client out of its party. The rest get the new member list, the next member
    /// becomes owner if the owner left, and an empty party goes away.</summary>
    public static void LeaveParty(Client _client, bool _tellLeaver)
    {
        Party _party = _client.party;
        if (_party == null) return;

        _party.members.Remove(_client);
        _client.party = null;
        if (_tellLeaver) ServerSend.PartyAnswer(_client, ServerPackets.partyleft, true, _client.id);
        Log($"{_client.Name} left party {_party.id}");

        if (_party.members.Count == 0)
        {
            parties.Remove(_party.id);
            Log($"Party {_party.id} is empty and was removed");
            return;
        }
        if (_party.ownerId == _client.id) _party.ownerId = _party.members[0].id;
        ServerSend.PartyUpdated(_party);
    }

    /// <summary>Plays the next song of the cue from its start; with an empty cue the party stops.</summary>
    public static void NextSong(Party _party)
    {
        if (_party.cue.Count == 0)
        {
            Log($"Party {_party.id}: the cue is empty, stopping");
            _party.current = null;
            _party.second = 0;
            _party.playing = false;
            ServerSend.PlayPause(_party, ServerPackets.pause);
            return;
        }

        _party.current = _party.cue[0];
        _party.cue.RemoveAt(0);
        _party.second = 0;
        _party.playing = true;
        Log($"Party {_party.id}: playing song {_party.current.id} ({_party.current.title})");
        ServerSend.PlaySong(_party, _party.current.id, 0);
        ServerSend.PartyCueUpdate(_party.members, _party);
    }

    /// <summary>Fetches a song (file: URI or http on this machine) into the songs folder and adds it.
    /// Runs outside the lock, so a slow download doesn't hold up the server.</summary>
    public static void DownloadSong(string _url)
    {
        Uri _uri;
        if (!Uri.TryCreate(_url, UriKind.Absolute, out _uri) || !(_uri.IsFile || ((_uri.Scheme == "http" || _uri.Scheme == "https") && _uri.IsLoopback)))
        {
            Log($"addsong: refused {_url} (only file: URIs and this machine)");
            return;
        }

        string _name = Path.GetFileName(_uri.LocalPath);
        foreach (char _c in Path.GetInvalidFileNameChars()) _name = _name.Replace(_c, '_');
        if (_name.Length == 0) _name = "Song " + DateTime.Now.Ticks;
        if (!_name.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase)) _name += ".mp3";
        string _path = Path.Combine(songsFolder, _name);

        if (File.Exists(_path))
        {
            Log($"addsong: {_name} is already in the songs folder");
            return;
        }

        string _temp = _path + ".download";
        try
        {
            using (WebClient _web = new WebClient())
            {
                _web.DownloadFile(_uri, _temp);
            }
        }
        catch (Exception _ex)
        {
            Log($"addsong: fetching {_url} failed: {_ex.Message}");
            File.Delete(_temp);
            return;
        }

        lock (stateLock)
        {
            if (File.Exists(_path))
            {
                Log($"addsong: {_name} is already in the songs folder");
                File.Delete(_temp);
                return;
            }
            File.Move(_temp, _path);
            Song _song = ReadSongFile(_path, songs.Count + 1);
            if (_song == null)
            {
                Log($"addsong: {_name} is not a readable MP3, not added");
                File.Delete(_path);
                return;
            }
            songs.Add(_song);
            Log($"addsong: added song {_song.id}: {_song.author} - {_song.title} ({_song.duration} s)");
        }
    }

    public static void Log(string _msg)
    {
        Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {_msg}");
    }
}

public class Party
{
    public int id;
    public int ownerId;
    public List<Client> members = new List<Client>();
    /// <summary>The songs still to come; the one playing is not in it.</summary>
    public List<Song> cue = new List<Song>();
    public Song current;
    public double second;
    public bool playing;

    public Party(Client _owner)
    {
        id = _owner.id;
        ownerId = _owner.id;
    }
}

/// <summary>One connected client: its id, username, party and TCP connection.</summary>
public class Client
{
    public static int dataBufferSize = 4096;

    public int id;
    public string username;
    public int niloxId;
    public Party party;

    private TcpClient socket;
    private NetworkStream stream;
    private Packet receivedData;
    private byte[] receiveBuffer;

    public Client(int _id)
    {
        id = _id;
    }

    public string Name
    {
        get { return username ?? $"client {id}"; }
    }

    public void Connect(TcpClient _socket)
    {
        socket = _socket;
        socket.ReceiveBufferSize = dataBufferSize;
        socket.SendBufferSize = dataBufferSize;

        stream = socket.GetStream();
        receivedData = new Packet();
        receiveBuffer = new byte[dataBufferSize];

        stream.BeginRead(receiveBuffer, 0, dataBufferSize, ReceiveCallback, null);
    }

    /// <summary>Writes a packet that already carries its length. Called under the state lock, so
    /// packets leave in the order they were made.</summary>
    public void SendData(Packet _packet)
    {
        try
        {
            if (stream != null)
            {
                stream.Write(_packet.ToArray(), 0, _packet.Length());
            }
        }
        catch (Exception _ex)
        {
            Server.Log($"Error sending data to {Name}: {_ex.Message}");
        }
    }

    private void ReceiveCallback(IAsyncResult _result)
    {
        try
        {
            if (stream == null) return;
            int _byteLength = stream.EndRead(_result);
            if (_byteLength <= 0)
            {
                Disconnect();
                return;
            }

            byte[] _data = new byte[_byteLength];
            Array.Copy(receiveBuffer, _data, _byteLength);

            lock (Server.stateLock)
            {
                if (receivedData == null) return;
                bool _reset = HandleData(_data);
                if (receivedData == null) return; // a disconnect packet closed it
                receivedData.Reset(_reset);
            }
            if (stream != null)
            {
                stream.BeginRead(receiveBuffer, 0, dataBufferSize, ReceiveCallback, null);
            }
        }
        catch
        {
            Disconnect();
        }
    }

    /// <summary>Handles every whole packet in the received bytes, the way the client does. Returns
    /// false when the last packet has not fully arrived, so its length is read again later.</summary>
    private bool HandleData(byte[] _data)
    {
        int _packetLength = 0;

        receivedData.SetBytes(_data);

        if (receivedData.UnreadLength() >= 4)
        {
            _packetLength = receivedData.ReadInt();
            if (_packetLength <= 0)
            {
                return true;
            }
        }

        while (_packetLength > 0 && _packetLength <= receivedData.UnreadLength())
        {
            byte[] _packetBytes = receivedData.ReadBytes(_packetLength);
            using (Packet _packet = new Packet(_packetBytes))
            {
                int _packetId = _packet.ReadInt();
                ServerHandle.Handle(this, _packetId, _packet);
            }
            if (receivedData == null)
            {
                return true; // the packet was a disconnect
            }

            _packetLength = 0;
            if (receivedData.UnreadLength() >= 4)
            {
                _packetLength = receivedData.ReadInt();
                if (_packetLength <= 0)
                {
                    return true;
                }
            }
        }

        if (_packetLength <= 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>Leaves the party and closes the connection. A second call does nothing.</summary>
    public void Disconnect()
    {
        lock (Server.stateLock)
        {
            if (socket == null) return;
            Server.Log($"{Name} (id {id}) has disconnected");
            Server.LeaveParty(this, false);
            Server.clients.Remove(id);

            socket.Close();
            socket = null;
            stream = null;
            receivedData = null;
        }
    }
}
