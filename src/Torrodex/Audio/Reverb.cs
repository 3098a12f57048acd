/*
 * Captures what the default output device is playing through WASAPI loopback, passes each 32-bit
 * sample through a high-pass biquad filter and plays the result through a shared-mode WASAPI
 * output at a gain set by the intensity. Every part of the chain lives in static fields: Create
 * builds it only while Enabled is true, and Destroy tears it down. Changing the intensity or the
 * cutoff destroys and rebuilds the whole chain, so new settings take effect through Create.
 */
using System;
using System.Text;
using NAudio;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Dsp;
using NAudio.Wave.SampleProviders;
using LanvonexUniversalLib.Logging;
namespace Torrodex.Audio
{
    public static class Reverb
    {
        public static bool Enabled { get; private set; } = false;

        /// <summary>
        /// Kept as a percentage, turned into the output gain on each captured buffer.
        /// </summary>
        private static float intensity = 100;

        private static WasapiLoopbackCapture waveIn;
        private static BufferedWaveProvider bufferedWaveProvider;
        private static VolumeSampleProvider volumeProvider;

        private static WasapiOut wasapiOut;

        private static BiQuadFilter filter;
        /// <summary>
        /// High-pass cutoff in hertz, read only when Create builds the filter.
        /// </summary>
        private static int cutoff = 200;

        public static void Enable()
        {
            // Enabled must be true before Create, which otherwise only logs a warning; the Destroy
            // in between stops a chain left by an earlier Enable from capturing alongside the new
            // one.
            Enabled = true;
            Destroy();
            Create();
        }
        public static void Disable()
        {
            Enabled = false;
            Destroy();
        }

        public static float Intensity
        {

            get { return intensity; }
            set
            {
                // While disabled, Create just logs and returns, so the new value is only stored
                // for the next Enable.
                Destroy();
                intensity = value;
                Create();
            }
        }
        public static int Cuttof
        {
            get { return cutoff; }
            set
            {
                Destroy();
                cutoff = value;
                Create();
            }
        }
        /// <summary>
        /// Each field is null-checked, so calling this twice or before any Create does nothing
        /// extra; only the capture and the output are disposed, the providers and filter are simply
        /// dropped.
        /// </summary>
        public static void Destroy()
        {
            if (filter != null)
            {
                filter = null;
            }
            if (wasapiOut != null)
            {
                wasapiOut.Dispose();
                wasapiOut = null;
            }
            if (volumeProvider != null)
            {
                volumeProvider = null;
            }
            if (bufferedWaveProvider != null)
            {
                bufferedWaveProvider = null;
            }
            if (waveIn != null)
            {
                waveIn.Dispose();
                waveIn = null;
            }
        }
        public static void Create()
        {


            if (Enabled == false)
            {
                Log.Warning("Cant create reverb reverb is disavled");
                return;
            }
            waveIn = new WasapiLoopbackCapture();
            bufferedWaveProvider = new BufferedWaveProvider(waveIn.WaveFormat);
            volumeProvider = new VolumeSampleProvider(bufferedWaveProvider.ToSampleProvider());

            wasapiOut = new WasapiOut(AudioClientShareMode.Shared, 0);

            // Frequencies below the cutoff (200 Hz by default) are cut, with a Q of 1, at the
            // sample rate of the captured format.
            filter = BiQuadFilter.HighPassFilter(waveIn.WaveFormat.SampleRate, cutoff, 1);
            wasapiOut.Init(volumeProvider);
            wasapiOut.Play();
            waveIn.StartRecording();

            waveIn.DataAvailable += (sender, e) =>
            {


                // Treats every 4 bytes as one 32-bit float sample, whatever the channel count, and
                // filters the buffer in place.
                for (int i = 0; i < e.BytesRecorded; i += 4)
                {
                    // Destroy can null the filter while a capture callback is still running, so
                    // it is read once, and samples pass through unfiltered rather than throwing.
                    BiQuadFilter f = filter;
                    if (f == null) continue;
                    // Convert to 32-bit float

                    byte[] bbyte = BitConverter.GetBytes(f.Transform(BitConverter.ToSingle(e.Buffer, i)));
                    // Writes the filtered sample over the original bytes, so the buffer queued
                    // below holds filtered audio.
                    Buffer.BlockCopy(bbyte, 0, e.Buffer, i, 4);
                }

                BufferedWaveProvider buffered = bufferedWaveProvider;
                VolumeSampleProvider volume = volumeProvider;
                if (buffered != null && volume != null)
                {
                    buffered.AddSamples(e.Buffer, 0, e.BytesRecorded);
                    // Intensity is a percentage: the default of 100 gives a gain of 0.8.
                    volume.Volume = 0.8f * intensity / 100;
                }

             
            };
        }

    }
}
