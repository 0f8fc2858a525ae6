namespace LaunchPad
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// The standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) as a HashAlgorithm; the
    /// hash is the checksum's four bytes in the machine's order, so BitConverter.ToUInt32 reads it back.
    /// </summary>
    public class CRC32 : HashAlgorithm
    {
        private static readonly uint[] Table = BuildTable();

        private uint crc;

        public CRC32()
        {
            this.HashSizeValue = 32;
            this.Initialize();
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var value = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }

                table[i] = value;
            }

            return table;
        }

        public override void Initialize()
        {
            this.crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i++)
            {
                this.crc = Table[(this.crc ^ array[i]) & 0xFF] ^ (this.crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            return BitConverter.GetBytes(~this.crc);
        }
    }
}
