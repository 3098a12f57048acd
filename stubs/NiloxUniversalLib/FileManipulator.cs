// Stand-in for the file helper of NiloxUniversalLib, which is not available here. It writes and
// reads values in the same layout as Packet (int, then UTF-8 strings with their length, bools as
// one byte) and saves the bytes to a file.
using System.IO;

namespace NiloxUniversalLib.FIleManipulation
{
    public class FileManipulator : Packet
    {
        public FileManipulator() : base() { }

        public FileManipulator(byte[] data) : base(data) { }

        /// <summary>Writes everything written so far to path; an existing file is kept unless overwrite is set.</summary>
        public void saveToFile(string path, bool overwrite)
        {
            if (File.Exists(path) && !overwrite)
            {
                return;
            }
            File.WriteAllBytes(path, ToArray());
        }
    }
}
