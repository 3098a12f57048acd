// Stand-in for NAudio's WaveOut: there is no sound device (winmm) here. While playing it pulls
// samples from its provider at the rate of the provider's wave format, as a device would, so
// positions advance in real time; at the end of the samples it stops.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOut : IWavePlayer
    {
        private IWaveProvider waveProvider;
        private Timer timer;
        private readonly Stopwatch played = new Stopwatch();
        private long bytesPulled;
        private readonly object lockObject = new object();

        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;
        /// <summary>
        /// Volume is stored but never read, and pulled samples are discarded, so setting it changes
        /// nothing here, unlike NAudio's WaveOut, where it sets the output device's volume.
        /// </summary>
        public float Volume { get; set; } = 1f;
        public WaveFormat OutputWaveFormat => waveProvider.WaveFormat;
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            this.waveProvider = waveProvider;
        }

        public void Play()
        {
            lock (lockObject)
            {
                if (PlaybackState == PlaybackState.Playing)
                {
                    return;
                }
                PlaybackState = PlaybackState.Playing;
                played.Start();
                timer = new Timer(Pull, null, 0, 50);
            }
        }

        public void Resume()
        {
            if (PlaybackState == PlaybackState.Paused)
            {
                Play();
            }
        }

        public void Pause()
        {
            lock (lockObject)
            {
                if (PlaybackState == PlaybackState.Playing)
                {
                    Halt(PlaybackState.Paused);
                }
            }
        }

        public void Stop()
        {
            lock (lockObject)
            {
                if (PlaybackState != PlaybackState.Stopped)
                {
                    Halt(PlaybackState.Stopped);
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Halt(PlaybackState state)
        {
            timer?.Dispose();
            timer = null;
            played.Stop();
            PlaybackState = state;
            if (state == PlaybackState.Stopped)
            {
                PlaybackStopped?.Invoke(this, new StoppedEventArgs());
            }
        }

        /// <summary>Reads as many bytes as the device would have played since the last pull.</summary>
        private void Pull(object state)
        {
            lock (lockObject)
            {
                if (PlaybackState != PlaybackState.Playing)
                {
                    return;
                }
                WaveFormat format = waveProvider.WaveFormat;
                long due = (long)(played.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
                due -= due % format.BlockAlign;
                int count = (int)(due - bytesPulled);
                if (count <= 0)
                {
                    return;
                }
                byte[] buffer = new byte[count];
                int read = waveProvider.Read(buffer, 0, count);
                bytesPulled += count;
                if (read == 0)
                {
                    Halt(PlaybackState.Stopped);
                }
            }
        }
    }
}
