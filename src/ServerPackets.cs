/// <summary>Sent from server to client.</summary>
public enum ServerPackets
{
    /// <summary>
    /// Values start at 1 and rise by one in declaration order, so sendsearchqueerryresut is 2.
    /// </summary>
    welcome = 1,
    sendsearchqueerryresut,     
    playsong,
    sendsongdata,

    partyupdated,
    partycreated,
    partyjoined,
    partyleft,
    partysongupdate,
    partycueupdate,
    play,
    pause,

    updatefrienlist,
    addFriendResult,
    invitetoparty
}
