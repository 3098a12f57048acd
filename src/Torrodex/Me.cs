/*
 * Keeps the current user's id, name, password and autologin flag in static properties and persists
 * them to a binary file under the working directory's data folder. Each setter rewrites the whole
 * record through saveME. Name and password go through SongHandler.Crypt when saved and
 * SongHandler.Decrypt when loaded. If the loaded flag is set, loadME starts a login with the
 * stored credentials.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NiloxUniversalLib.FIleManipulation;
using LanvonexUniversalLib.Logging;
using Torrodex.UI;
using System.Windows.Forms;

namespace Torrodex
{
    /// <summary>
    /// for now used to be logged in other the next time
    /// </summary>
    public static class Me
    {
        private readonly static string filelocation = Directory.GetCurrentDirectory() + "\\data\\me.galmeno";
        private readonly static string dirlocation = Directory.GetCurrentDirectory() + "\\data";

        public static int NiloxID { get; private set; }
        public static string Username { get; private set; }
        private static string Password { get; set; }
        public static bool autologin { get; private set; } = true;

        public static void setAutologin(bool value)
        {
            autologin = value;
            saveME();
        }

        public static void setCredentials(int id, string username, string pasword)
        {
            NiloxID = id;
            Username = username;
            Password = pasword;
            saveME();
        }

        public static async void loadME()
        {
            #region create file
            if (!Directory.Exists(dirlocation))
                Directory.CreateDirectory(dirlocation);

            // With no saved file there is nothing to log in with, so autologin is switched off and
            // the other fields keep their defaults.
            if(!File.Exists(filelocation))
            {
                autologin = false;
                return;
            }
            #endregion
            // Fields are read in the order saveME writes them (id, name, password, flag), so a
            // change to one method needs the same change in the other.
            FileManipulator fM = new FileManipulator(File.ReadAllBytes(filelocation));

            NiloxID = fM.ReadInt(true);

            Username = SongHandler.Decrypt(fM.ReadString(true));
            Password = SongHandler.Decrypt(fM.ReadString(true));

            autologin = fM.ReadBool(true);

            if(autologin)
            {
                // Login.instance must be set by the time this delay ends, or the call below has no
                // form to use.
                await Task.Delay(200);
                Log.Warning("AUTOLOGIN:");
                Login.instance.TryLogin(Username,Password);
            }
        }

        public static void saveME()
        {
            FileManipulator fM = new FileManipulator();

            fM.Write(NiloxID);

            fM.Write(SongHandler.Crypt(Username));
            fM.Write(SongHandler.Crypt(Password));

            fM.Write(autologin);

            fM.saveToFile(filelocation, true);
        }


    }
}
