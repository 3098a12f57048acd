using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LanvonexUniversalLib.Logging;
using NiloxUniversalLib.FIleManipulation;
using Torrodex.Audio;

/// <summary>
/// Keeps the songs this client knows, downloads their data into the cache folder and hands them to
/// the SongPlayer.
/// </summary>
public static class SongHandler
{
    private readonly static string dirlocation = Directory.GetCurrentDirectory() + "\\data";
    private readonly static string cachelocation = dirlocation + "\\cache";
    private readonly static string songslocation = dirlocation + "\\songs.galmeno";

    public static SongPlayer sp = new SongPlayer();
    public static Song currentsong { get { return sp.currentsong; } }

    /// <summary>Seconds the player may drift from the server's position before it seeks.</summary>
    public static double maxdifference = 2;

    private static List<Song> songs = new List<Song>();

    /// <summary>Adds a song to the known songs and saves the list; a known id is replaced.</summary>
    public static void addSong(Song song)
    {
        lock (songs)
        {
            songs.RemoveAll(s => s.id == song.id);
            songs.Add(song);
            saveData();
        }
    }

    public static Song getSongByID(int id)
    {
        lock (songs)
        {
            return songs.FirstOrDefault(s => s.id == id);
        }
    }

    public static void PlaySong(Song song)
    {
        Log.Info($"[SongHandler] - Playing {song.title} - {song.author}");
        sp.Play(song);
        sp.Resume();
    }

    public static void Update(int id, int duration, int second)
    {
        sp.Update(id, duration, second);
    }

    /// <summary>Fetches the song's url into the cache folder and gives the song its data.</summary>
    public static void DownloadSong(Song song)
    {
        song.downloading = true;
        try
        {
            Directory.CreateDirectory(cachelocation);
            byte[] data;
            using (WebClient client = new WebClient())
            {
                data = client.DownloadData(song.url);
            }
            string location = cachelocation + "\\" + song.id + ".mp3";
            File.WriteAllBytes(location, data);
            song.location = location;
            song.setData(data);
            Log.Info($"[SongHandler] - Downloaded {song.title} ({data.Length} bytes)");
        }
        catch (Exception e)
        {
            Log.Error($"[SongHandler] - Download of {song.url} failed: {e.Message}");
        }
        finally
        {
            song.downloading = false;
        }
    }

    /// <summary>Deletes the files left in the cache folder and returns how many there were.</summary>
    public static int clearCache()
    {
        if (!Directory.Exists(cachelocation))
        {
            return 0;
        }
        string[] files = Directory.GetFiles(cachelocation);
        foreach (string file in files)
        {
            File.Delete(file);
        }
        return files.Length;
    }

    /// <summary>Loads the known songs that addSong saved; cached data isn't kept, so they have no location.</summary>
    public static void loadData()
    {
        if (!File.Exists(songslocation))
        {
            return;
        }
        FileManipulator fM = new FileManipulator(File.ReadAllBytes(songslocation));
        int count = fM.ReadInt(true);
        lock (songs)
        {
            songs.Clear();
            for (int i = 0; i < count; i++)
            {
                songs.Add(new Song(fM.ReadInt(true), fM.ReadString(true), fM.ReadString(true), fM.ReadInt(true), string.Empty, fM.ReadString(true)));
            }
        }
        Log.Info($"[SongHandler] - Loaded {count} known songs");
    }

    private static void saveData()
    {
        Directory.CreateDirectory(dirlocation);
        FileManipulator fM = new FileManipulator();
        fM.Write(songs.Count);
        foreach (Song song in songs)
        {
            fM.Write(song.id);
            fM.Write(song.title);
            fM.Write(song.author);
            fM.Write(song.duration);
            fM.Write(song.url);
        }
        fM.saveToFile(songslocation, true);
    }

    /// <summary>Encodes text for Me's file; Decrypt gives it back.</summary>
    public static string Crypt(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    public static string Decrypt(string text)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
