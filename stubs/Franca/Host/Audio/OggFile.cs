// Stand-in for the Franca engine's Ogg Vorbis reading (written from its callers): only the length is read.
using System;
using System.IO;

namespace Franca.Audio
{
    internal static class OggFile
    {
        /// <summary>
        /// The length of an Ogg Vorbis file: the last page's granule position over the sample
        /// rate in the identification header. A file that is not Ogg Vorbis, such as an empty
        /// placeholder, has length zero. A missing file throws FileNotFoundException.
        /// </summary>
        public static TimeSpan GetDuration(string path)
        {
            if (!System.IO.File.Exists(path))
                throw new FileNotFoundException("Sound file not found: " + path, path);
            byte[] data = System.IO.File.ReadAllBytes(path);
            if (data.Length < 28 || !IsPage(data, 0))
                return TimeSpan.Zero;
            // The first packet starts after the 27-byte page header and the segment table; the
            // sample rate is at byte 12 of the "\x01vorbis" header.
            int packet = 27 + data[26];
            if (packet + 16 > data.Length || data[packet] != 1 || data[packet + 1] != (byte)'v')
                return TimeSpan.Zero;
            uint rate = BitConverter.ToUInt32(data, packet + 12);
            for (int i = data.Length - 27; i >= 0; i--)
            {
                if (IsPage(data, i))
                {
                    long granule = BitConverter.ToInt64(data, i + 6);
                    if (rate == 0 || granule <= 0)
                        return TimeSpan.Zero;
                    return TimeSpan.FromSeconds(granule / (double)rate);
                }
            }
            return TimeSpan.Zero;
        }

        private static bool IsPage(byte[] data, int at)
        {
            return data[at] == (byte)'O' && data[at + 1] == (byte)'g' && data[at + 2] == (byte)'g' && data[at + 3] == (byte)'S';
        }
    }
}
