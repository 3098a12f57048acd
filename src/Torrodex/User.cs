namespace Torrodex
{
    /// <summary>
    /// holds NiloxID and Username aswell as online status of users when requested
    /// </summary>
    public class User
    {
        public int NiloxID;
        public string Username;
        public bool online;

        /// <summary>
        /// The constructor leaves online false until it is assigned.
        /// </summary>
        public User(int NiloxID, string username)
        {
            this.NiloxID = NiloxID;
            this.Username = username;
        }

    }
}
