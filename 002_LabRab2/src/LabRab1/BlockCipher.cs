/*
 * Encrypts and decrypts 64-bit blocks with a 12-round Feistel network over two 32-bit halves,
 * using the same 32-bit key in every round. Both directions split the block, run the rounds
 * through F and recombine the halves. F reads the byte substitution table that the constructor
 * fills once.
 */
using System;

namespace LabRab1
{
    public class BlockCipher
    {
        private const int ROUNDS_COUNT = 12;
        private readonly byte[] conversionTable = new byte[256];

        public BlockCipher ( )
        {
            InitializeConversionTable ( );
        }

        private void InitializeConversionTable ( )
        {
            Console.WriteLine ( "Initializing BlockCipher conversion table (LabRab1)..." );

            for ( var i = 0 ; i < 256 ; i++ )
            {
                // Triangular numbers mod 256: index 5 gives 5*6/2 = 15, and index 255 gives 32640
                // % 256 = 128.
                conversionTable[i] = ( byte ) ( ( i * ( i + 1 ) >> 1 ) % 256 );
            }
            Console.WriteLine ( "Conversion table initialized." );
        }

        private UInt32[] SplittingInput ( UInt64 input)
        {
            return
            [
                ( UInt32 ) ( input & 0xFFFFFFFF ) ,
                ( UInt32 ) ( input >> 32 )
            ];
        }

        private UInt64 CombineOutput ( UInt32 low , UInt32 high ) => ( UInt64 ) high << 32 | low;

        public UInt64 Encrypt ( UInt64 input , UInt32 key )
        {
            var split = SplittingInput ( input );

            var l = split[0];
            var r = split[1];

            for ( var i = 0 ; i < ROUNDS_COUNT ; i++ )
            {
                // Each round maps (l, r) to (r, l ^ F(r)); no swap follows the last round, so l
                // goes back out as the low word.
                var newR = l ^ F ( r , key );

                l = r;
                r = newR;
            }

            return CombineOutput ( l , r );
        }

        public UInt64 Decrypt ( UInt64 input , UInt32 key )
        {
            var split = SplittingInput ( input );
            var l = split[0];
            var r = split[1];

            for ( var i = 0 ; i < ROUNDS_COUNT ; i++ )
            {
                var temp = l;

                // Inverts one encryption round: from (r, l ^ F(r)) it recovers l by XORing in F of
                // the current l, so F need not be invertible.
                l = r ^ F ( l , key );
                r = temp;
            }

            return CombineOutput ( l , r );
        }

        private uint F ( uint x , uint key )
        {
            var result = x;

            result = SBlock ( result );
            result += key;
            result = ( result << 3 ) | ( result >> 29 );
            result = SBlock ( result );

            return result;
        }

        private UInt32 SBlock ( UInt32 x )
        {
            // Bytes are replaced independently and reassembled in the same order, so endianness
            // does not affect the result.
            var bytes = BitConverter.GetBytes ( x );
            for ( int i = 0 ; i < bytes.Length ; i++ )
            {
                bytes[i] = conversionTable[bytes[i]];
            }
            return BitConverter.ToUInt32 ( bytes , 0 );
        }
    }
}
