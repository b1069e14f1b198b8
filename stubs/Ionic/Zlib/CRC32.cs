// Stands in for DotNetZip's Ionic.Zlib.CRC32 (part of the small working replacement of DotNetZip; the
// served DotNetZip package has no net35 build): the CRC-32 (IEEE 802.3) that zip entries carry.
namespace Ionic.Zlib
{
    public class CRC32
    {
        static readonly uint[] table = MakeTable();
        uint crc = 0xFFFFFFFF;

        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        public int Crc32Result
        {
            get { return unchecked((int)~crc); }
        }

        public void SlurpBlock(byte[] block, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                crc = table[(crc ^ block[i]) & 0xFF] ^ (crc >> 8);
        }
    }
}
