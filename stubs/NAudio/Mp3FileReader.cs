// Stand-in for NAudio's Mp3FileReader, whose MP3 codec (Windows' msacm32) does not exist here: a
// WaveStream that decodes the MP3 with the NLayer package into 32-bit float samples.
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : WaveStream
    {
        private readonly MpegFile mpegFile;
        private readonly WaveFormat waveFormat;

        public Mp3FileReader(Stream inputStream)
        {
            mpegFile = new MpegFile(inputStream);
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
        }

        public override WaveFormat WaveFormat => waveFormat;

        /// <summary>Length and position count bytes of decoded float samples.</summary>
        public override long Length => mpegFile.Length;

        public override long Position
        {
            get { return mpegFile.Position; }
            set { mpegFile.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile.ReadSamples(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mpegFile.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
