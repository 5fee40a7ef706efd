/*
 * Turns a non-empty string into an integer. The string gets its decimal length appended, is
 * repeated and cut to 128 characters, encoded as Windows-1251 and hashed. Hash fills a square byte
 * grid row by row, each cell mixing its left, upper and upper-left neighbours with a precomputed G
 * sequence. Each row's last cell gives one output byte, and ComputeHash returns the sum of the
 * first 24 of those bytes.
 */
using System;
using System.Text;

namespace LabRab2
{
    public class GTHashAlgorithm
    {
        private const byte T_PLUS = 165;
        private const byte G_PLUS = 23;
        private const byte T_SHIFT = 3;
        private const byte G_SHIFT = 3;
        private const int TARGET_LENGTH = 128;

        public int ComputeHash ( string data )
        {
            if ( string.IsNullOrEmpty ( data ) )
            {
                throw new ArgumentException ( "Input string cannot be null or empty.", nameof ( data ) );
            }
            Console.WriteLine ( $"Hashing string: \"{data}\"" );

            var dataWithLength = data + data.Length.ToString();
            Console.WriteLine($"String with length appended: \"{dataWithLength}\"");

            var processedString = MultiplyString ( dataWithLength );
            Console.WriteLine ( $"String multiplied/truncated to {TARGET_LENGTH} chars: \"{processedString.Substring ( 0 , Math.Min ( 30 , processedString.Length ) )}...\"" );

            Encoding.RegisterProvider ( CodePagesEncodingProvider.Instance );
            byte[] messageBytes;
            try
            {
                // Exception fallbacks make an unencodable character throw instead of becoming a
                // substitute byte. The code page is single-byte, so 128 characters give 128 bytes.
                messageBytes = Encoding.GetEncoding ( "Windows-1251" , new EncoderExceptionFallback ( ) , new DecoderExceptionFallback ( ) )
                    .GetBytes ( processedString );
            }
            catch ( EncoderFallbackException ex )
            {
                Console.WriteLine ( $"FATAL: Error encoding the processed string to Windows-1251: {ex.Message}" );

                throw;
            }

            Console.WriteLine ( $"String as Windows-1251 bytes ({messageBytes.Length}) ready for hashing." );

            var hashBytes = Hash ( messageBytes );

            Console.WriteLine ( $"Generated 128-byte hash. First few bytes (hex): {BitConverter.ToString ( hashBytes , 0 , Math.Min ( 16 , hashBytes.Length ) ).Replace ( "-" , "" )}" );

            int sum = 0;
            // Each byte is at most 255, so the returned sum lies between 0 and 24 * 255 = 6120.
            int hashBytesToSum = Math.Min ( 24 , hashBytes.Length );

            for ( int i = 0 ; i < hashBytesToSum ; i++ )
            {
                sum += hashBytes[i];
            }

            Console.WriteLine ( $"Sum of first {hashBytesToSum} hash bytes: {sum}" );
            return sum;
        }

        private string MultiplyString ( string s )
        {
            var sb = new StringBuilder ( s );
            // Appends whole copies until there are at least 128 characters, then keeps the first
            // 128; longer input is just truncated.
            while ( sb.Length < TARGET_LENGTH )
            {
                sb.Append ( s );
            }

            return sb.ToString ( 0 , TARGET_LENGTH );
        }

        private byte[] Hash ( byte[] msgBytes )
        {
            if ( msgBytes == null )
                throw new ArgumentNullException ( nameof ( msgBytes ) );

            // Other lengths only log a warning; the empty case is rejected next.
            if ( msgBytes.Length != TARGET_LENGTH )
            {
                 Console.WriteLine ( $"Warning: Hash function received {msgBytes.Length} bytes, expected {TARGET_LENGTH}. Algorithm might behave unexpectedly." );
            }

            if ( msgBytes.Length == 0 )
                throw new ArgumentException ( "Input byte array cannot be empty.", nameof ( msgBytes ) );

            var length = msgBytes.Length;

            var hashResult = new byte[length];
            // Grid size grows with the square of the length: 128 bytes need 128 * 128 * 2 = 32768
            // bytes. Slot 0 of a cell holds its mixed value, and slot 1 holds that value plus a
            // constant.
            var tArray = new byte[length , length , 2];
            var gArray = new byte[length];

            // G must be complete first because column 0 of row i reads both G[i] and G[i - 1].
            for ( var i = 0 ; i < length ; i++ )
            {
                G ( i , gArray );
            }

            // Row-major order ensures that the left, upper and upper-left cells T reads are
            // already set.
            for ( var i = 0 ; i < length ; i++ )
            {
                for ( var j = 0 ; j < length ; j++ )
                {
                    T ( i , j , msgBytes , tArray , gArray );
                }

                hashResult[i] = tArray[i , length - 1 , 1];
            }

            return hashResult;
        }

        private void G ( int index , byte[] GArray )
        {
            // G[0] = rotl(24, 3) = 192; G[1] = rotl(23 + 192 = 215, 3) = 190.
            if ( index == 0 )
                GArray[index] = CircularShiftLeft ( G_PLUS + 1 , G_SHIFT );
            else
                GArray[index] = CircularShiftLeft (( byte ) ( G_PLUS + GArray[index - 1] ) , G_SHIFT );
        }

        private void T ( int row , int col , byte[] msgBytes , byte[,,] TArray , byte[] GArray )
        {
            byte tValue , tPlus;

            // Row 0 uses message bytes where other rows use the upper cell's slot 0, and column 0
            // uses G[row] where other columns use the left cell's slot 1. The added constant is
            // T_PLUS XOR the upper-left slot 0. On the edges msg[col - 1] or G[row - 1] takes that
            // slot's place, and at the corner the constant is 164.
            if ( row == 0 )
            {
                if ( col == 0 )
                {
                    // For "password8..." byte 112 rotates to 131, so tValue = 192 ^ 131 = 67 and
                    // slot 1 = 67 + 164 = 231.
                    tValue = ( byte ) ( GArray[row] ^ CircularShiftLeft ( msgBytes[0] , T_SHIFT ) );
                    tPlus = T_PLUS - 1;
                }
                else
                {
                    tValue = ( byte ) ( TArray[row , col - 1 , 1] ^ CircularShiftLeft ( msgBytes[col] , T_SHIFT ) );
                    tPlus = ( byte ) ( T_PLUS ^ msgBytes[col - 1] );
                }
            }
            else
            {
                if ( col == 0 )
                {
                    tValue = ( byte ) ( GArray[row] ^ CircularShiftLeft ( TArray[row - 1 , col , 0] , T_SHIFT ) );
                    tPlus = ( byte ) ( T_PLUS ^ GArray[row - 1] );
                }
                else
                {
                    tValue = ( byte ) ( TArray[row , col - 1 , 1] ^ CircularShiftLeft ( TArray[row - 1 , col , 0] , T_SHIFT ) );
                    tPlus = ( byte ) ( T_PLUS ^ TArray[row - 1 , col - 1 , 0] );
                }
            }

            TArray[row , col , 0] = tValue;
            TArray[row , col , 1] = ( byte ) ( tValue + tPlus );
        }

        private byte CircularShiftLeft ( byte value , byte count )
        {
            // Counts are reduced mod 8, and zero returns the value unchanged. Otherwise the byte
            // cast discards bits shifted past bit 7 while the right shift brings them in at the
            // bottom.
            count %= 8;
            if ( count == 0 ) return value;
            return ( byte ) ( ( value << count ) | ( value >> ( 8 - count ) ) );
        }
    }
}
