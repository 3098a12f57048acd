// Stand-in for the Nilox account service that Login signs in with; the real service is not
// available here. It accepts any non-empty username and password and answers a stable positive id
// for the username; an empty field is refused with 0.
namespace NiloxUniversalLib.Accounts
{
    public static class AccountService
    {
        public static int SignIn(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return 0;
            }

            // FNV-1a over the characters, so the same name gives the same id on every run.
            uint hash = 2166136261;
            foreach (char c in username)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)(hash % int.MaxValue) + 1;
        }
    }
}
