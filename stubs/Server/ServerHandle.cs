// Stand-in for the real music server: the handlers of the client's packets (ClientPackets, fields
// in the order ClientSend writes them) and the packets sent back (ServerPackets, fields in the order
// ClientHandle reads them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrodex;

public class ServerHandle
{
    private delegate void PacketHandler(Client _client, Packet _packet);
    private static Dictionary<int, PacketHandler> packetHandlers;

    public static void Initialize()
    {
        packetHandlers = new Dictionary<int, PacketHandler>()
        {
            { (int)ClientPackets.welcomeReceived, welcomeReceived },
            { (int)ClientPackets.disconnect, disconnect },
            { (int)ClientPackets.searchquerry, searchquerry },
            { (int)ClientPackets.requestsong, requestsong },
            { (int)ClientPackets.requestsongdata, requestsongdata },
            { (int)ClientPackets.addsong, addsong },
            { (int)ClientPackets.createparty, createparty },
            { (int)ClientPackets.joinparty, joinparty },
            { (int)ClientPackets.leaveparty, leaveparty },
            { (int)ClientPackets.getpartycue, getpartycue },
            { (int)ClientPackets.play, play },
            { (int)ClientPackets.pause, pause },
            { (int)ClientPackets.next, next },
            { (int)ClientPackets.skip, skip },
            { (int)ClientPackets.requestupdatefrienlist, requestupdatefrienlist },
            { (int)ClientPackets.addFriend, addFriend },
            { (int)ClientPackets.inviteFriendToParty, inviteFriendToParty },
        };
    }

    /// <summary>Runs the handler of a packet; called under the state lock.</summary>
    public static void Handle(Client _client, int _packetId, Packet _packet)
    {
        PacketHandler _handler;
        if (!packetHandlers.TryGetValue(_packetId, out _handler))
        {
            Server.Log($"{_client.Name}: packet id {_packetId} has no handler");
            return;
        }
        try
        {
            _handler(_client, _packet);
        }
        catch (Exception _ex)
        {
            Server.Log($"{_client.Name}: packet {(ClientPackets)_packetId} failed: {_ex.Message}");
        }
    }

    private static void welcomeReceived(Client _client, Packet _packet)
    {
        int _myId = _packet.ReadInt();
        _client.username = _packet.ReadString();
        _client.niloxId = _packet.ReadInt();
        Server.knownUsers.Add(_client.username);
        Server.Log($"Client {_client.id} is {_client.username} (account {_client.niloxId})");
        if (_myId != _client.id)
        {
            Server.Log($"{_client.Name} claims the wrong id {_myId}!");
        }
    }

    private static void disconnect(Client _client, Packet _packet)
    {
        _packet.ReadInt();
        _client.Disconnect();
    }

    private static void searchquerry(Client _client, Packet _packet)
    {
        string _text = _packet.ReadString();
        List<Song> _found = Server.songs.Where(_s => _s.title.IndexOf(_text, StringComparison.OrdinalIgnoreCase) >= 0
            || _s.author.IndexOf(_text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        Server.Log($"{_client.Name} searches '{_text}': {_found.Count} songs");
        ServerSend.SearchResult(_client, _found);
    }

    private static void requestsong(Client _client, Packet _packet)
    {
        int _songId = _packet.ReadInt();
        Song _song = Server.GetSong(_songId);
        Party _party = _client.party;
        if (_song == null || _party == null)
        {
            Server.Log($"{_client.Name} requests song {_songId}: " + (_song == null ? "no such song" : "not in a party"));
            return;
        }

        bool _startsNow = _party.current == null;
        if (_startsNow)
        {
            _party.current = _song;
            _party.second = 0;
            _party.playing = true;
        }
        else
        {
            _party.cue.Add(_song);
        }
        Server.Log($"{_client.Name} requests song {_song.id} ({_song.title}) in party {_party.id}" + (_startsNow ? ", playing it now" : ", added to the cue"));
        ServerSend.SongData(_party.members, _song, _startsNow);
        ServerSend.PartyCueUpdate(_party.members, _party);
    }

    private static void requestsongdata(Client _client, Packet _packet)
    {
        int _songId = _packet.ReadInt();
        Song _song = Server.GetSong(_songId);
        if (_song == null)
        {
            Server.Log($"{_client.Name} asks for song {_songId}, which doesn't exist");
            return;
        }
        ServerSend.SongData(new[] { _client }, _song, false);
    }

    private static void addsong(Client _client, Packet _packet)
    {
        string _url = _packet.ReadString();
        Server.Log($"{_client.Name} adds a song from {_url}");
        ThreadPool.QueueUserWorkItem(_ => Server.DownloadSong(_url));
    }

    private static void createparty(Client _client, Packet _packet)
    {
        _packet.ReadString();
        Server.LeaveParty(_client, false);
        if (Server.parties.ContainsKey(_client.id))
        {
            // Its own party from before still has other members.
            Server.Log($"{_client.Name} can't create party {_client.id}: it still exists");
            ServerSend.PartyAnswer(_client, ServerPackets.partycreated, false, _client.id);
            return;
        }

        Party _party = new Party(_client);
        _party.members.Add(_client);
        _client.party = _party;
        Server.parties.Add(_party.id, _party);
        Server.Log($"{_client.Name} created party {_party.id}");
        ServerSend.PartyAnswer(_client, ServerPackets.partycreated, true, _party.id);
        ServerSend.PartyUpdated(_party);
    }

    private static void joinparty(Client _client, Packet _packet)
    {
        int _partyId = _packet.ReadInt();
        Party _party;
        if (!Server.parties.TryGetValue(_partyId, out _party))
        {
            Server.Log($"{_client.Name} can't join party {_partyId}: no such party");
            ServerSend.PartyAnswer(_client, ServerPackets.partyjoined, false, _partyId);
            return;
        }

        if (_client.party != _party)
        {
            Server.LeaveParty(_client, false);
            _party.members.Add(_client);
            _client.party = _party;
        }
        Server.Log($"{_client.Name} joined party {_party.id}");
        ServerSend.PartyAnswer(_client, ServerPackets.partyjoined, true, _party.id);
        ServerSend.PartyUpdated(_party);
        ServerSend.PartyCueUpdate(new[] { _client }, _party);
        if (_party.current != null && _party.playing)
        {
            ServerSend.SongData(new[] { _client }, _party.current, true);
            ServerSend.PartySongUpdate(new[] { _client }, _party);
        }
    }

    private static void leaveparty(Client _client, Packet _packet)
    {
        int _partyId = _packet.ReadInt();
        if (_client.party == null || _client.party.id != _partyId)
        {
            Server.Log($"{_client.Name} can't leave party {_partyId}: not in it");
            ServerSend.PartyAnswer(_client, ServerPackets.partyleft, false, _client.id);
            return;
        }
        Server.LeaveParty(_client, true);
    }

    private static void getpartycue(Client _client, Packet _packet)
    {
        int _partyId = _packet.ReadInt();
        Party _party;
        Server.parties.TryGetValue(_partyId, out _party);
        ServerSend.PartyCueUpdate(new[] { _client }, _party);
    }

    private static void play(Client _client, Packet _packet)
    {
        _packet.ReadString();
        if (_client.party == null) return;
        _client.party.playing = true;
        Server.Log($"{_client.Name}: play in party {_client.party.id}");
        ServerSend.PlayPause(_client.party, ServerPackets.play);
    }

    private static void pause(Client _client, Packet _packet)
    {
        _packet.ReadString();
        if (_client.party == null) return;
        _client.party.playing = false;
        Server.Log($"{_client.Name}: pause in party {_client.party.id}");
        ServerSend.PlayPause(_client.party, ServerPackets.pause);
    }

    private static void next(Client _client, Packet _packet)
    {
        _packet.ReadString();
        if (_client.party == null) return;
        Server.Log($"{_client.Name}: next in party {_client.party.id}");
        Server.NextSong(_client.party);
    }

    private static void skip(Client _client, Packet _packet)
    {
        float _fraction = _packet.ReadFloat();
        _packet.ReadString();
        Party _party = _client.party;
        if (_party == null || _party.current == null) return;
        _party.second = Math.Max(0f, Math.Min(1f, _fraction)) * _party.current.duration;
        Server.Log($"{_client.Name}: skip to {(int)_party.second} s in party {_party.id}");
        ServerSend.PartySongUpdate(_party.members, _party);
    }

    private static void requestupdatefrienlist(Client _client, Packet _packet)
    {
        _packet.ReadString();
        ServerSend.FriendList(_client);
    }

    private static void addFriend(Client _client, Packet _packet)
    {
        string _name = _packet.ReadString();
        List<string> _mine = FriendsOf(_client.username);
        string _why = null;
        if (_client.username == null) _why = "Log in first!";
        else if (!Server.knownUsers.Contains(_name)) _why = $"There is no user {_name}!";
        else if (_name == _client.username) _why = "You can't add yourself!";
        else if (_mine.Contains(_name)) _why = $"{_name} is already your friend!";
        if (_why != null)
        {
            Server.Log($"{_client.Name} can't add friend {_name}: {_why}");
            ServerSend.AddFriendResult(_client, false, _why);
            return;
        }

        _mine.Add(_name);
        FriendsOf(_name).Add(_client.username);
        Server.Log($"{_client.Name} and {_name} are friends now");
        ServerSend.AddFriendResult(_client, true, $"{_name} is now your friend!");
        ServerSend.FriendList(_client);
        Client _other = Server.GetOnlineUser(_name);
        if (_other != null) ServerSend.FriendList(_other);
    }

    private static void inviteFriendToParty(Client _client, Packet _packet)
    {
        string _name = _packet.ReadString();
        Client _other = Server.GetOnlineUser(_name);
        if (_other == null)
        {
            Server.Log($"{_client.Name} invites {_name}, who is not online");
            return;
        }
        Server.Log($"{_client.Name} (id {_client.id}) invites {_name}");
        ServerSend.InviteToParty(_other, _client.id, _client.Name);
    }

    public static List<string> FriendsOf(string _username)
    {
        List<string> _list;
        if (_username == null) return new List<string>();
        if (!Server.friends.TryGetValue(_username, out _list))
        {
            _list = new List<string>();
            Server.friends.Add(_username, _list);
        }
        return _list;
    }
}

/// <summary>Every packet starts with its ServerPackets id; the length is put in front when it is sent.</summary>
public class ServerSend
{
    private static void SendTCPData(IEnumerable<Client> _to, Packet _packet)
    {
        _packet.WriteLength();
        foreach (Client _client in _to) _client.SendData(_packet);
    }

    /// <summary>Song on the wire: id, title, author, duration in seconds, url.</summary>
    private static void WriteSong(Packet _packet, Song _song)
    {
        _packet.Write(_song.id);
        _packet.Write(_song.title);
        _packet.Write(_song.author);
        _packet.Write(_song.duration);
        _packet.Write(_song.url);
    }

    private static void WriteSongs(Packet _packet, List<Song> _songs)
    {
        _packet.Write(_songs.Count);
        foreach (Song _song in _songs) WriteSong(_packet, _song);
    }

    /// <summary>User on the wire: id, username, online.</summary>
    private static void WriteUser(Packet _packet, User _user)
    {
        _packet.Write(_user.NiloxID);
        _packet.Write(_user.Username);
        _packet.Write(_user.online);
    }

    public static void Welcome(Client _client, string _msg)
    {
        using (Packet _packet = new Packet((int)ServerPackets.welcome))
        {
            _packet.Write(_msg);
            _packet.Write(_client.id);
            SendTCPData(new[] { _client }, _packet);
        }
    }

    public static void SearchResult(Client _client, List<Song> _songs)
    {
        using (Packet _packet = new Packet((int)ServerPackets.sendsearchqueerryresut))
        {
            WriteSongs(_packet, _songs);
            SendTCPData(new[] { _client }, _packet);
        }
    }

    public static void PlaySong(Party _party, int _songId, int _startSecond)
    {
        using (Packet _packet = new Packet((int)ServerPackets.playsong))
        {
            _packet.Write(_songId);
            _packet.Write(_startSecond);
            SendTCPData(_party.members, _packet);
        }
    }

    public static void SongData(IEnumerable<Client> _to, Song _song, bool _autoplay)
    {
        using (Packet _packet = new Packet((int)ServerPackets.sendsongdata))
        {
            WriteSong(_packet, _song);
            _packet.Write(_autoplay);
            SendTCPData(_to, _packet);
        }
    }

    /// <summary>The members (by their connection id, all online) and the owner's id.</summary>
    public static void PartyUpdated(Party _party)
    {
        using (Packet _packet = new Packet((int)ServerPackets.partyupdated))
        {
            _packet.Write(_party.members.Count);
            foreach (Client _member in _party.members)
            {
                WriteUser(_packet, new User(_member.id, _member.Name) { online = true });
            }
            _packet.Write(_party.ownerId);
            SendTCPData(_party.members, _packet);
        }
    }

    /// <summary>partycreated / partyjoined (success, partyId) or partyleft (success, userId).</summary>
    public static void PartyAnswer(Client _client, ServerPackets _id, bool _success, int _number)
    {
        using (Packet _packet = new Packet((int)_id))
        {
            _packet.Write(_success);
            _packet.Write(_number);
            SendTCPData(new[] { _client }, _packet);
        }
    }

    public static void PartySongUpdate(IEnumerable<Client> _to, Party _party)
    {
        using (Packet _packet = new Packet((int)ServerPackets.partysongupdate))
        {
            WriteSong(_packet, _party.current);
            _packet.Write((int)_party.second);
            SendTCPData(_to, _packet);
        }
    }

    /// <summary>The cue of a party; no party has an empty cue.</summary>
    public static void PartyCueUpdate(IEnumerable<Client> _to, Party _party)
    {
        using (Packet _packet = new Packet((int)ServerPackets.partycueupdate))
        {
            WriteSongs(_packet, _party != null ? _party.cue : new List<Song>());
            SendTCPData(_to, _packet);
        }
    }

    /// <summary>play or pause, which have no fields.</summary>
    public static void PlayPause(Party _party, ServerPackets _id)
    {
        using (Packet _packet = new Packet((int)_id))
        {
            SendTCPData(_party.members, _packet);
        }
    }

    /// <summary>The client's friends; a friend's id is its connection id while online, else 0.</summary>
    public static void FriendList(Client _client)
    {
        List<string> _friends = ServerHandle.FriendsOf(_client.username);
        using (Packet _packet = new Packet((int)ServerPackets.updatefrienlist))
        {
            _packet.Write(_friends.Count);
            foreach (string _name in _friends)
            {
                Client _online = Server.GetOnlineUser(_name);
                WriteUser(_packet, new User(_online != null ? _online.id : 0, _name) { online = _online != null });
            }
            SendTCPData(new[] { _client }, _packet);
        }
    }

    public static void AddFriendResult(Client _client, bool _success, string _msg)
    {
        using (Packet _packet = new Packet((int)ServerPackets.addFriendResult))
        {
            _packet.Write(_success);
            _packet.Write(_msg);
            SendTCPData(new[] { _client }, _packet);
        }
    }

    public static void InviteToParty(Client _client, int _fromUserId, string _username)
    {
        using (Packet _packet = new Packet((int)ServerPackets.invitetoparty))
        {
            _packet.Write(_fromUserId);
            _packet.Write(_username);
            SendTCPData(new[] { _client }, _packet);
        }
    }
}
