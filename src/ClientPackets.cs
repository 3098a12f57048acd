/// <summary>Sent from client to server.</summary>
public enum ClientPackets
{
    /// <summary>
    /// Values start at 1 and rise by one in declaration order, so disconnect is 2 and
    /// inviteFriendToParty comes last.
    /// </summary>
    welcomeReceived = 1,
    disconnect,
    searchquerry,
    requestsong,
    requestsongdata,
    addsong,

    createparty,
    joinparty,
    leaveparty,
    getpartycue,
    play,
    pause,
    next,
    skip,

    requestupdatefrienlist,
    addFriend , inviteFriendToParty
    

}
