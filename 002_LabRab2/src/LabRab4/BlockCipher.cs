/*
 * Runs a 12-round Feistel-style cipher over a 64-bit block with a 32-bit key. A block is split
 * into two 32-bit halves by BitConverter, and each round mixes one half with F of the other and
 * then swaps them. The halves are joined back in the same byte order. F passes the bytes twice
 * through a substitution table that is filled at the start of Encrypt and read as it stands by
 * SBlock.
 */
using System;
using System.Linq;
using System.Text;

namespace LabRab4
{
    internal class BlockCipher
    {

        /// <summary>
        /// Substitution table in which entry i is the triangular number i(i+1)/2 mod 256.
        /// </summary>
        private byte[] conversionTable = new byte[256];

        private const int ROUNDS_COUNT = 12;


        private uint[] SplittingInput(ulong input)
        {
            var s = new uint[2];
            byte[] bytes = BitConverter.GetBytes(input);
            // The low four bytes, in platform byte order, become the left half and the high four
            // the right.
            s[0] = BitConverter.ToUInt32(bytes, 0);

            s[1] = BitConverter.ToUInt32(bytes, 4);

            return s;
        }


        public ulong Encrypt(ulong input, uint key)
        {
            for (int i = 0; i < 256; i++)
            {
                // Multiplication binds before the shift, so i = 3 gives 6 and i = 255 gives 32640
                // mod 256 = 128.
                conversionTable[i] = (byte)((i * (i + 1) >> 1) % 256);
            }

            var s = SplittingInput(input);
            uint left = s[0];
            uint right = s[1];

            for (int round = 0; round < ROUNDS_COUNT; round++)
            {
                left = left ^ F(right, key);

                var temp = left;
                left = right;
                right = temp;
            }


            // The halves are written back left then right, mirroring how SplittingInput reads
            // them.
            var output = BitConverter.GetBytes(left).Concat(BitConverter.GetBytes(right)).ToArray();

            return BitConverter.ToUInt64(output);
        }

        public ulong Decrypt(ulong input, uint key)
        {
            var s = SplittingInput(input);
            uint left = s[0];
            uint right = s[1];

            for (int round = 0; round < ROUNDS_COUNT; round++)
            {
                // Here F of the left half is XORed into the right half before the swap.
                right = right ^ F(left, key);

                var temp = left;
                left = right;
                right = temp;
            }

            var output = BitConverter.GetBytes(left).Concat(BitConverter.GetBytes(right)).ToArray();
            return BitConverter.ToUInt64(output);
        }
        private uint F(uint x, uint key)
        {
            x = SBlock(x);
            // The addition wraps modulo 2^32, and the shift then clears the top three bits before
            // the second substitution.
            x += key;
            x = x >> 3;
            x = SBlock(x);
            return x;
        }


        private uint SBlock(uint x)
        {
            byte[] bytes = BitConverter.GetBytes(x);

            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = conversionTable[bytes[i]];
            }

            x = BitConverter.ToUInt32(bytes, 0);
            return x;
        }
    }
}
