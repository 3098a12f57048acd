using System.Collections.Generic;
using Torrodex;

/// <summary>
/// The party this client is in, as the server last described it. partyID 0 stands for no party.
/// </summary>
public static class PartyHandler
{
    public static int partyID = 0;
    public static bool isinparty = false;
    public static int ownerID = 0;
    public static List<User> users = new List<User>();
}
