using System;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using LanvonexUniversalLib.Logging;

namespace Torrodex
{
    /// <summary>
    /// Holds one song at a time; the stream, reader and output are replaced together on each song
    /// change or skip.
    /// </summary>
    public class ArrayPlayer : IDisposable
    {
        // Hauptobjekte der Soundausgabe, immer noetig.
        public WaveOut wave = null;


        #region Other vars
        public MemoryStream ms = null;
        public Mp3FileReader mp3FileReader = null;
        #endregion


        /// <summary>
        /// Frees all created vars:
        /// <para><b>ms · </b>MemoryStream</para>
        /// <para><b>wave · </b>WaveOut</para>
        /// <para><b>mp3FileReader · </b>Mp3FileReader</para>
        /// </summary>
        public void Dispose()
        {
            wave?.Dispose();
            wave = null;
            ms?.Dispose();
            ms = null;
            mp3FileReader?.Dispose();
            mp3FileReader = null;
        }


        /// <summary>
        /// Set a new song to play.
        /// </summary>
        /// <param name="song">Object of Song.</param>
        public void setSong(global::Song song)
        {
            // Everything from the previous song is released before the new stream is opened, so
            // only one output exists at a time.
            Destroy();
            ms = new MemoryStream(song.data);
            Init();
        }

        /// <summary>
        /// Init a new song
        /// </summary>
        private void Init()
        {
            // The reader and the output need the stream to stay open, so ms must be released only
            // after they are no longer used.
            mp3FileReader = new Mp3FileReader(ms);
            wave = new WaveOut();
            wave.Init(mp3FileReader);
        }

        /// <summary>
        /// Disposes all song objects
        /// </summary>
        private void Destroy()
        {
            Stop();
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
            if (mp3FileReader != null)
            {
                mp3FileReader.Flush();
                mp3FileReader.Dispose();
                mp3FileReader = null;
            }
            if (wave != null)
            {
                wave.Dispose();
                wave = null;
            }
        }

        /// <summary>
        /// Play, or Resume, the Song
        /// </summary>
        public void Play()
        {
            if (wave != null)
            {
                if (wave.PlaybackState == PlaybackState.Stopped)
                {
                    wave.Play();
                    Log.Info("[ArrayPlayer] - Play");
                }

                // Separate checks rather than else, so a state change made by Play is checked
                // again here.
                if (wave.PlaybackState == PlaybackState.Paused)
                {
                    wave.Resume();
                    Log.Info("[ArrayPlayer] - Resume");
                }
            }
        }

        /// <summary>
        /// Pause the Song
        /// </summary>
        public void Pause()
        {
            if (wave != null)
            {
                if (wave.PlaybackState == PlaybackState.Playing)
            {
                    wave.Pause();
                    Log.Info("[ArrayPlayer] - Pause");
            }
            }
        }

        /// <summary>
        /// Stop the Song
        /// </summary>
        public void Stop()
        {
            if (wave != null)
            {
                // Stop is skipped when already stopped, so no log line is written for that case.
                if (wave.PlaybackState == PlaybackState.Paused || wave.PlaybackState == PlaybackState.Playing)
                {
                    wave.Stop();
                    Log.Info("[ArrayPlayer] - Stop");
                }
            }
        }

        /// <summary>
        /// Skips the song a given amount of seconds, if the song is either paused or played.
        /// </summary>
        /// <param name="starsecond">The starting second</param>
        /// <param name="song">The song object</param>
        /// <returns>Returns the current time spot.</returns>
        public long Skip(double starsecond, global::Song song)
        {
            if (wave != null)
            {
                if (wave.PlaybackState == PlaybackState.Paused || wave.PlaybackState == PlaybackState.Playing)
                {
                    // Destroy stops playback first, so after a skip the new output is initialised
                    // but not started, and Play must be called to hear it.
                    Destroy();

                    ms = new MemoryStream(song.data);
            mp3FileReader = new Mp3FileReader(ms);

            OffsetSampleProvider p = new OffsetSampleProvider(mp3FileReader.ToSampleProvider());
                    p.SkipOver = TimeSpan.FromSeconds(starsecond);
                    // Take is the time left after the start point; for example a duration of 180
                    // with a start of 30 gives 150 seconds.
                    p.Take = TimeSpan.FromSeconds(song.duration - starsecond);
                    wave = new WaveOut();
                    wave.Init(p);
                }
            }

            // This reads the position of the reader in bytes, not seconds; if wave was null on
            // entry it reads the field as it was left.
            return mp3FileReader.Position;
        }

        /// <summary>
        /// Skips the song a given amount of seconds, if the song is either paused or played.
        /// </summary>
        /// <param name="percentage">The starting second in percentage.</param>
        /// <returns>Returns the current time spot.</returns>
        public long Skip(float percentage)
        {
            if (wave != null)
            {
                if (wave.PlaybackState == PlaybackState.Paused || wave.PlaybackState == PlaybackState.Playing)
                {
                    Destroy();

                    ms = new MemoryStream(SongHandler.currentsong.data);
                    mp3FileReader = new Mp3FileReader(ms);

                    // Klammern sind wichtig für die Calc
                    OffsetSampleProvider p = new OffsetSampleProvider(mp3FileReader.ToSampleProvider());
                    // The share is applied to duration and rounded to whole seconds, so the start
                    // point moves in one-second steps; for example a duration of 200 and 0.333
                    // gives 66.6, which rounds to 67.
                    p.SkipOver = TimeSpan.FromSeconds(Convert.ToInt32((SongHandler.currentsong.duration * percentage)));
                    // Take uses the same rounded start, so skipped plus taken time equals the
                    // duration.
                    p.Take = TimeSpan.FromSeconds(SongHandler.currentsong.duration - Convert.ToInt32((SongHandler.currentsong.duration * percentage)));
                    wave = new WaveOut();
                    wave.Init(p);
                }
            }

            return mp3FileReader.Position;
        }
    }
}
