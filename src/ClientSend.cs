/*
 * Builds and sends the client's requests to the server: each public method logs, creates a Packet
 * with its ClientPackets id, writes its fields and hands it to SendTCPData, which adds the length
 * and passes it to Client.instance.tcp. The using block disposes the packet once SendData returns.
 * Sending depends on Client having connected; TCP.SendData skips the write while its socket is
 * null and logs exceptions rather than passing them to the caller.
 */
using Torrodex;
using LanvonexUniversalLib.Logging;

/// <summary>
/// Each packet starts with its ClientPackets id, then its fields in the order the server reads
/// them. The length is added last, when it is sent.
/// </summary>
public class ClientSend
{
    /// <summary>Sends a packet to the server via TCP.</summary>
    /// <param name="_packet">The packet to send to the sever.</param>
    private static void SendTCPData(Packet _packet)
    {
        // The length must be written after all fields so that it covers the id and every field the
        // method wrote.
        _packet.WriteLength();
        Client.instance.tcp.SendData(_packet);
    }

    /// <summary>Sends a packet to the server via UDP.</summary>
    /// <param name="_packet">The packet to send to the sever.</param>
    private static void SendUDPData(Packet _packet)
    {
        // UDP.SendData inserts myId at the front after this, so the id is not counted in the
        // length: [myId][length][id][fields].
        _packet.WriteLength();
        Client.instance.udp.SendData(_packet);
    }

    #region Packets
    public static void welcomeReceived()
    {
        Log.Networking($"Sending 'welcomereceived'()");

        using (Packet _packet = new Packet((int)ClientPackets.welcomeReceived))
        {
            // Relies on ClientHandle.welcome having stored myId just before it calls this method.
            _packet.Write(Client.instance.myId);
            _packet.Write(Me.Username);
            _packet.Write(Me.NiloxID);
            SendTCPData(_packet);
        }
    }
    public static void Disconnect()
    {
        Log.Networking($"Sending 'Disconnect'()");
        // Client.Disconnect sends this before clearing isConnected and closing the TCP socket,
        // since the write needs the stream still open.
        using (Packet _packet = new Packet((int)ClientPackets.disconnect))
        {
            _packet.Write(Client.instance.myId);
            SendTCPData(_packet);
        }
    }

    public static void searchQuerry(string querry)
    {
        Log.Networking("Sending 'searchQuerry' querry(" + querry + ")");
        using (Packet _packet = new Packet((int)ClientPackets.searchquerry))
        {
            _packet.Write(querry);
            SendTCPData(_packet);
        }
    }

    public static void addsong(string url) 
    {
        // Only the empty string is rejected here; any other value is sent unchanged.
        if (url == string.Empty)
        {
            Log.Error("Sending 'addsong' url(" + url + ") failed because url is null");
            return;
        }
        Log.Networking("Sending 'addsong' url(" + url + ")");
        using (Packet _packet = new Packet((int)ClientPackets.addsong))
        {
            _packet.Write(url);
            SendTCPData(_packet);
        }
    }

    public static void requestSong(Song song)
    {
        
        Log.Networking("Sending 'requestSong'("+song.title+")");
        using (Packet _packet = new Packet((int)ClientPackets.requestsong))
        {
            // Only the song's id goes on the wire; title is used just for the log.
            _packet.Write(song.id);
            SendTCPData(_packet);
        }
    }

    public static void requestSongData(int id)
    {
        Log.Networking($"Sending 'requestSongData' id({id})");
        using (Packet _packet = new Packet((int)ClientPackets.requestsongdata))
        {
            _packet.Write(id);
            SendTCPData(_packet);
        }

    }
    public static void createParty()
    {
        Log.Networking($"Sending 'createParty");
        using (Packet _packet = new Packet((int)ClientPackets.createparty))
        {
            // The fixed string is this packet's only field; play, pause, next and
            // sendUpdateFriendlist follow the same shape with their own text.
            _packet.Write("Nothing to say");
            SendTCPData(_packet);
        }
    }
    
    public static void joinParty(int partyID)
    {
        Log.Networking($"Sending 'joinParty({partyID})");
        using (Packet _packet = new Packet((int)ClientPackets.joinparty))
        {
            // joinParty, leaveParty and sendGetCue each carry one int party id and differ only in
            // their ClientPackets id.
            _packet.Write(partyID);
            SendTCPData(_packet);
        }
    }

    public static void leaveParty(int partyID)
    {
        Log.Networking($"Sending 'leaveParty({partyID})");
        using (Packet _packet = new Packet((int)ClientPackets.leaveparty))
        {
            _packet.Write(partyID);
            SendTCPData(_packet);
        }
    }

    public static void sendGetCue(int partyID)
    {
        Log.Networking($"Sending 'sendGetCue({partyID})");
        using (Packet _packet = new Packet((int)ClientPackets.getpartycue))
        {
            _packet.Write(partyID);
            SendTCPData(_packet);
        }
    }

    public static void play()
    {
        Log.Networking($"Sending 'play");
        using (Packet _packet = new Packet((int)ClientPackets.play))
        {
            _packet.Write("play");
            SendTCPData(_packet);
        }
    }
    public static void pause()
    {
        Log.Networking($"Sending 'pause");
        using (Packet _packet = new Packet((int)ClientPackets.pause))
        {
            _packet.Write("pause");
            SendTCPData(_packet);
        }
    }
    public static void next()
    {
        Log.Networking($"Sending 'next");
        using (Packet _packet = new Packet((int)ClientPackets.next))
        {
            _packet.Write("next");
            SendTCPData(_packet);
        }
    }
    public static void skip(float percentage)
    {
        Log.Networking($"Sending 'skip' percentage({percentage})");
        using (Packet _packet = new Packet((int)ClientPackets.skip))
        {
            // The float is written before the text, so the server must read percentage first; e.g.
            // skip(0.5f) writes 0.5 then "skip".
            _packet.Write(percentage);
            _packet.Write("skip");
            SendTCPData(_packet);
        }
    }

    public static void sendUpdateFriendlist()
    {
        Log.Networking($"Sending 'sendUpdateFriends");
        using (Packet _packet = new Packet((int)ClientPackets.requestupdatefrienlist))
        {
            _packet.Write("Nothing to say");
            SendTCPData(_packet);
        }
    }

    public static void sendAddFriend(string username)
    {
        Log.Networking($"Sending 'sendAddFriend  username("+username+")");
        using (Packet _packet = new Packet((int)ClientPackets.addFriend))
        {
            // The friend is named by username rather than by id, as is the invitee in
            // sendInviteToParty.
            _packet.Write(username);
            SendTCPData(_packet);
        }
    }

    public static void sendInviteToParty(string username)
    {
        Log.Networking($"Sending 'sendInviteToParty username(" + username + ")");
        using (Packet _packet = new Packet((int)ClientPackets.inviteFriendToParty))
        {
            _packet.Write(username);
            SendTCPData(_packet);
        }
    }
    #endregion
}
