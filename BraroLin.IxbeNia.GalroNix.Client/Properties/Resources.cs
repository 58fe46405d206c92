using System.IO;

namespace BraroLin.IxbeNia.GalroNix.Client.Properties
{
    /// <summary>
    /// The WAV resources of the scan feedback. The device's sounds are not in the tree: both are
    /// blank placeholders, a valid WAV of 0.1 s of silence (8 kHz, 8 bit, mono).
    /// </summary>
    internal class Resources
    {
        private static readonly byte[] _silence = Silence();

        internal static byte[] GoodRead
        {
            get { return _silence; }
        }

        internal static byte[] ErrorSound
        {
            get { return _silence; }
        }

        private static byte[] Silence()
        {
            const int samples = 800;
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                w.Write(new[] { 'R', 'I', 'F', 'F' });
                w.Write(36 + samples);
                w.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(8000);
                w.Write(8000);
                w.Write((short)1);
                w.Write((short)8);
                w.Write(new[] { 'd', 'a', 't', 'a' });
                w.Write(samples);
                for (int i = 0; i < samples; i++)
                    w.Write((byte)0x80);
            }
            return ms.ToArray();
        }
    }
}
