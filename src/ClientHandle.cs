/*
 * Decodes server packets into client state and UI actions. Client registers each public static
 * method here against a ServerPackets id, and runs it from a callback queued through
 * ThreadManager.QueExecuteOnMainThread once a whole message has arrived, with the packet already
 * read past its id. Each handler must read fields in exactly the order the server wrote them,
 * because Packet reads them one after another. Results go to SongHandler, PartyHandler, the UI
 * forms and Info notices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanvonexUniversalLib.Logging;

using Torrodex;
using UI = Torrodex.UI;

public class ClientHandle
{
    public static void welcome(Packet packet)
    {
        string _msg = packet.ReadString();
        int _myId = packet.ReadInt();

        Log.Info($"Received 'welcome' msg({_msg}) id{_myId}");
        // myId must be stored before welcomeReceived, which writes Client.instance.myId into its
        // reply; UDP sends also put this id in front. A party is then requested straight away,
        // with no user action.
        Client.instance.myId = _myId;
        ClientSend.welcomeReceived();
        ClientSend.createParty();

    }

    public static void receiveSongData(Packet packet)
    {
        Log.Info("Received 'receiveSongData'");
        Song song = packet.ReadSong();
        bool autoplay = packet.ReadBool();

        // addSong is started on a pool thread and not awaited, so the play decision below does not
        // wait for it.
        Task.Run(()=>SongHandler.addSong(song));

        // Plays when the server asked for autoplay or when nothing is loaded yet; e.g. autoplay
        // false with a current song only adds it.
        if (autoplay|| SongHandler.sp.currentsong ==null)
        {
            Log.Debug("AutoPlay");
            SongHandler.PlaySong(song);

        }
    }

    public static void playSong(Packet packet) 
    {
        int songid = packet.ReadInt();
        int startposition = packet.ReadInt();

        // The id is looked up only in the local song store; an unknown id is logged and dropped,
        // and startposition is only used in the log.
        Song song = SongHandler.getSongByID(songid);
        if(song == null)
        {
            Log.Error($"[ClientHandle] - Song {songid} doesnt exist in local database!");
            return;
        }
        SongHandler.PlaySong(song);
        Info.create("Playing song:" + song.title +" - "+song.author, 1);
        Log.Info($"Received 'playSong' id({songid}) start{startposition}");
    }

    public static void receivesearchqueerryresut(Packet packet)
    {
        int amount = packet.ReadInt();
        // Rejects a negative count or one larger than the bytes left, so the loop stays bounded by
        // the packet size; e.g. amount 50 with 30 unread bytes is dropped before any song is read.
        if (amount < 0 || amount > packet.UnreadLength())
        {
            Log.Error($"[ClientHandle] - Invalid search result count({amount})");
            return;
        }
        List <Song> songs = new List<Song>();
        for (int i =0; i < amount; i++) 
        {
            songs.Add(packet.ReadSong());
        }
        Search.instance.updateSearchresult(songs);

        Log.Info($"Received 'sendsearchqueerryresut' count({amount})");
    }

    public static void receivePartyCueUpdate(Packet packet) 
    {

        Log.Networking($"Received 'receivePartyCueUpdate'");

        int amount = packet.ReadInt();
        if (amount < 0 || amount > packet.UnreadLength())
        {
            Log.Error($"[ClientHandle] - Invalid cue count({amount})");
            return;
        }
        List<Song> cue = new List<Song>();
        for (int i = 0; i < amount; i++)
        {
            cue.Add(packet.ReadSong());
        }
        // An amount of 0 passes the check and hands setCue an empty list.
        UI.Forms.Cue.setCue(cue);
        

    }

    public static void receivePartySongUpdate(Packet packet)
    {
        Song song = packet.ReadSong();
        int startposition = packet.ReadInt();
        SongHandler.Update(song.id, song.duration, startposition);
        
    }

    public static void receivePartyUpdated(Packet packet)
    {
        
        List<User> users = new List<User>();

        int count = packet.ReadInt();
        Log.Networking($"Received 'receivePartyUpdated' count({count})");
        if (count < 0 || count > packet.UnreadLength())
        {
            Log.Error($"[ClientHandle] - Invalid party user count({count})");
            return;
        }
        for (int i = 0; i < count; i++) 
        {
            users.Add(packet.ReadUser());
        }
        // The owner id follows the user list, so it can only be read after all count users.
        int owner = packet.ReadInt();

        
     

        PartyHandler.ownerID = owner;
        PartyHandler.users = users;
        
        // Party state is stored even when the Party form is closed; the form is refreshed only if
        // it exists.
        if (UI.Forms.Party.instance != null)
        {
            UI.Forms.Party.UpdateData();
        }
        
       
    }


    public static void receivePartyCreated(Packet packet) 
    {
        bool succes = packet.ReadBool();
        int partyid = packet.ReadInt();

        if (succes)
        {
            
            // On success the id and flag are set before the refresh, so UpdateData sees the new
            // party; on failure PartyHandler is left as it was.
            PartyHandler.partyID = partyid;
            PartyHandler.isinparty = true;
            UI.Forms.Party.UpdateData();
            Log.Networking($"Received 'PartyCreated' succes({succes}) partyID{partyid}");
            Info.create("Party Created!", 1);
        }
        else 
        {
            Log.Error($"Received 'PartyCreated' succes({succes}) partyID{partyid}");
            Info.create("Party creation failed!", 1);
        }
    }


    public static void receivedPartyJoined(Packet packet) 
    {
        bool succes = packet.ReadBool();
        int partyid = packet.ReadInt();

        if (succes)
        {
            
            PartyHandler.partyID = partyid;
            PartyHandler.isinparty = true;
            UI.Forms.Party.UpdateData();
            Log.Networking($"Received 'PartyJoined' succes({succes}) partyID{partyid}");
            Info.create("Party Joined!", 1);
        }
        else
        {
            Log.Error($"Received 'PartyJoined' succes({succes}) partyID{partyid}");
            Info.create("Party join failed!", 1);

        }
    }

    public static void receivedPartyLeft(Packet packet)
    {
        bool succes = packet.ReadBool();
        int userid = packet.ReadInt();
        if (succes)
        {
            // Leaving resets partyID to 0 and clears isinparty; the int read from the packet is
            // only logged.
            PartyHandler.partyID = 0;
            PartyHandler.isinparty = false;
            UI.Forms.Party.UpdateData();
            Log.Networking($"Received 'PartyLeft' succes({succes}) partyID{userid}");
            Info.create("Party left!", 1);
        }
        else
        {
            Log.Error("Party leave failed!");
        }
    }

    public static void receivedPlay(Packet packet)
    {
        // No fields are read; the packet id alone resumes or pauses the shared player.
        SongHandler.sp.Resume();
    }

    public static void receivedPause(Packet packet)
    {
        SongHandler.sp.Pause();
    }

    public static void receiveupdatefriendlist(Packet packet)
    {
        List<User> friendlist = new List<User>();
        int count = packet.ReadInt();
        if (count < 0 || count > packet.UnreadLength())
        {
            Log.Error($"[ClientHandle] - Invalid friendlist count({count})");
            return;
        }
        for (int i = 0; i < count; i++)
        {
            friendlist.Add(packet.ReadUser());
        }
        // The parsed list is thrown away when the Friends form is not open.
        if(UI.Forms.Friends.instance != null)
        {
            UI.Forms.Friends.updateFriendlist(friendlist);
        }
    }

    public static void receiveAddFriendResult(Packet packet)
    {
        bool success = packet.ReadBool();
        string msg = packet.ReadString();

        // The server's message is shown either way, so its text carries the outcome.
        if (success)
        {
            Info.create(msg, 1);
        }
        else
        {
            Info.create(msg, 1);
        }
    }

    public static void receiveInviteToParty(Packet packet)
    {
        int fromUserID = packet.ReadInt();
        string username = packet.ReadString();

        // The sender's id and name go to the main window's DisplayInvite.
        UI.Window.instance.DisplayInvite(fromUserID, username);
    }

    
}
