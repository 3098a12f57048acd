/*
 * Keeps one ArrayPlayer and the song it plays in step with the position the server reports. Play
 * replaces both; Update takes a song id, the song length and the current second, switches to that
 * song through SongHandler, starts a background download when data is missing, loads the track
 * when none is loaded, seeks when the local position drifts too far, and refreshes the window's
 * progress and title. ready reports whether playback can go on, and the transport methods forward
 * to the ArrayPlayer, doing nothing when there is none, except the two Skip overloads.
 */
using NAudio.Wave;
using Torrodex.UI;
using LanvonexUniversalLib.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torrodex.Audio
{
    using Song = global::Song;

    public class SongPlayer
    {

        /// <summary>
        /// Replaced together with ap by Play and Clear.
        /// </summary>
        public Song currentsong = null;
        public ArrayPlayer ap = null;
        /// <summary>
        /// Checks in a fixed order and logs only the first condition that fails.
        /// </summary>
        public bool ready()
        {
            if (ap == null)
            {
                Log.Warning("NO ArrayPlayer");
                return false;
            }
            if (currentsong == null)
            {
                Log.Error("NO song");
                return false;
            }

            if (currentsong.downloading)
            {
                Log.Warning("Song downlaoding");
                return false;
            }
            if (currentsong.hasdata == false)
            {
                Log.Warning("NO DATA");
                return false;
            }
            if (ap.wave == null)
            {
                Log.Warning("no wave");
                return false;
            }

            return true;
        }
        public void Play(Song song)
        {
            Clear();
            this.ap = new ArrayPlayer();
            this.currentsong = song;

            // A song still downloading or without data gets an empty player; Update loads it
            // later, once data has arrived.
            if (song.downloading == false && song.hasdata)
            {
                ap.setSong(song);
            }

        }

        public void Clear()
        {
            // The old player is disposed before being dropped.
            if (this.ap != null)
            {
                this.ap.Dispose();

            }
            this.ap = null;
            this.currentsong = null;
        }
        /// <summary>
        /// Called with the server's playback state, and recovers from a missing player or song
        /// rather than failing.
        /// </summary>
        public void Update(int id, int duration, int second)
        {
            if (ap == null)
            {
                Log.Warning("NO ArrayPlayer");
                // This player has no track yet; the ap.wave check below loads one once the song
                // has data.
                ap = new ArrayPlayer();
            }
            if (currentsong == null)
            {
                Log.Error("NO song");
                Song song = SongHandler.getSongByID(id);
                if (song != null)
                {
                    currentsong = song;
                }
                else
                {
                    return;
                }

            }

            if (id != currentsong.id)
            {
                Log.Warning("Wrong song");
                Song song = SongHandler.getSongByID(id);
                if (song != null)
                {
                    currentsong = song;
                }
                else
                {
                    return;
                }
            }//если песни не и плеере или песня на плеера не та 



            if (currentsong.downloading)
            {
                Log.Warning("Song downlaoding");
                return;
            }//если скачивается то дальше смысла нет

            if (currentsong.hasdata == false)
            {
                Log.Warning("NO DATA");
                if (currentsong.hasdata == false && currentsong.downloading == false)
                {
                    // The download runs on the thread pool so Update returns at once; a later
                    // Update carries on with the song.
                    System.Threading.Tasks.Task.Run(() => SongHandler.DownloadSong(currentsong));
                }
                return;
            }//если нет данных и не скачивается то скачиваем


            if (ap.wave == null)
            {
                Log.Warning("no wave");
                // The same ArrayPlayer is disposed and then reused by setSong.
                ap.Dispose();
                ap.setSong(currentsong);
            }//если трека нет то придется создавать его



            // Runs only after the checks above, because Correct reads the loaded reader's current
            // time.
            Correct(duration, second);







            // Throws an OverflowException when duration is 0: the quotient is then infinite or NaN,
            // which no int can hold.
            Core.window.setSongPercentage(Convert.ToInt32((double)second / duration * 100));
            // For example "Title - Author (180s)", with the duration stored on the song.
            Core.window.lbsongtitle.Text = currentsong.title + " - " + currentsong.author + $" ({currentsong.duration}s)";

        }
        private void Correct(int duration, int second)
        {
            // The server's position as a fraction of the song, for the log; for example second 30
            // of 120 gives 0.25.
            double mustbe = (double)second / duration;

            // Only this absolute gap in seconds decides a seek.
            double difference = (ap.mp3FileReader.CurrentTime.TotalSeconds) - second;
            if (difference < 0)
            {
                difference *= -1;
            }
            // For example a local position of 40.5 s against a server second of 38 gives a gap of
            // 2.5, and a seek happens only if that exceeds SongHandler.maxdifference.
            if (difference > SongHandler.maxdifference)
            {
                //вернуть разницу в секундах
                Skip(second, currentsong);

                // Calls ap.Play right after the seek, so playback carries on from the new
                // position.
                Resume();

                Log.Warning($"[SongHandler] - skipped tp {mustbe * 100}% (seconf({second})) in song {currentsong.title} - {currentsong.author}");

            }
        }
        public void setVolume(float f)
        {
            // Does nothing until both a player and its wave exist.
            if (ap != null)
            {
                if (ap.wave != null)
                {
                    ap.wave.Volume = f;
                }
            }
        }
        public void Resume()
        {
            if (ap != null)
            {
                ap.Play();
            }

        }
        public void Pause()
        {
            if (ap != null)
            {
                ap.Pause();
            }
        
        }
        public void Stop()
        {
            if (ap != null)
            {
                ap.Stop();
            }
      
        }
        /// <summary>
        /// Unlike the methods above, this has no null check, so ap must already be set.
        /// </summary>
        public long Skip(double second, Song song)
        {
            return ap.Skip(second, song);
        }
        public long Skip(float percentage)
        {
            // Also needs ap to be set; the percentage is handed straight to the player.
            return ap.Skip(percentage);
        }

    }
}
