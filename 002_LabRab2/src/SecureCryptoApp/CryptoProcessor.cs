/*
 * Derives a key as the GT hash sum of a fixed phrase, encodes a fixed text into 24 Windows-1251
 * bytes split into three 8-byte blocks, and encrypts those blocks with BlockCipher in ECB, CBC,
 * CFB and IGE modes. One random seed, drawn once, serves as the IV for CBC and CFB and as both IGE
 * starting values. Each result is printed as hex with the seed bytes in front. The three mode
 * helpers handle exactly three blocks and only encrypt.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LabRab1;
using LabRab2;

namespace SecureCryptoApp
{
    internal static class CryptoProcessor
    {
        private static void Main ( string[] args )
        {
            // Registering the code-pages provider makes Windows-1251 available to GetEncoding here
            // and inside the hash.
            Encoding.RegisterProvider ( CodePagesEncodingProvider.Instance );

            var hashAlgo = new GTHashAlgorithm ( );
            var cipher = new BlockCipher ( );

            Console.WriteLine ( "--- Key Generation (using LabRab2 G/T Hash) ---" );
            const string secret = "password";
            // ComputeHash returns a sum of 24 bytes, so the key lies between 0 and 6120 and the
            // cast keeps its value.
            uint key = ( uint ) hashAlgo.ComputeHash ( secret );
            Console.WriteLine ( $"Derived Key (from hash sum): {key}" );
            Console.WriteLine ( "---------------------------------------------\n" );

            // Zero-filled: if the encoded text is shorter than 24 bytes the tail stays zero, and
            // bytes past 24 are dropped.
            byte[] input24Bytes = new byte[24];
            byte[] sourceData;
            const string inputString = "тексттексттекстектстетктст";

            try
            {
                sourceData = Encoding.GetEncoding ( "Windows-1251", new EncoderExceptionFallback ( ), new DecoderExceptionFallback ( ) )
                    .GetBytes ( inputString );
            }
            catch ( EncoderFallbackException ex )
            {
                Console.WriteLine ( "Error encoding input data: " + ex.Message );
                Console.ReadKey ( );
                return;
            }
            int bytesToCopy = Math.Min ( sourceData.Length , 24 );
            Array.Copy ( sourceData , input24Bytes , bytesToCopy );

            // Splits the 24 bytes into three 8-byte blocks; the mode helpers below assume exactly
            // this count.
            byte[][] blocks = new byte[3][];
            for ( int i = 0 ; i < 3 ; i++ )
            {
                blocks[i] = new byte[8];
                Array.Copy ( input24Bytes , i * 8 , blocks[i] , 0 , 8 );
            }

            Console.WriteLine ( "--- ECB Mode Processing (using LabRab1 BlockCipher) ---" );
            ulong[] blocksUlong = blocks.Select ( b => BitConverter.ToUInt64 ( b ) ).ToArray ( );
            // Each block is encrypted on its own with the same key, with no IV or chaining.
            for ( int i = 0 ; i < 3 ; i++ )
            {
                blocksUlong[i] = cipher.Encrypt ( blocksUlong[i] , key );
            }
            byte[] resultEcb = blocksUlong.Select ( b => BitConverter.GetBytes ( b ) )
                .SelectMany ( x => x ).ToArray ( );
            DisplayResults ( "ECB" , inputString , secret , key , resultEcb );

            Console.WriteLine ( "--- CBC Mode Processing (using LabRab1 BlockCipher) ---" );
            // Shifting right by one clears the top bit, so the seed is below 2^63. Its 8 bytes are
            // placed before the 24 ciphertext bytes, giving 32 bytes of output.
            ulong seed = BitConverter.ToUInt64 ( RandomNumberGenerator.GetBytes ( 8 ) ) >> 1;
            Console.WriteLine ( $"Generated Seed (IV): {seed}" );
            byte[][] resultCbcBlocks = ProcessCBCMode ( cipher , blocks , key , seed );
            byte[] resultCbc = BitConverter.GetBytes ( seed )
                .Concat ( resultCbcBlocks[0] )
                .Concat ( resultCbcBlocks[1] )
                .Concat ( resultCbcBlocks[2] )
                .ToArray ( );
            DisplayResults ( "CBC" , inputString , secret , key , resultCbc );

            Console.WriteLine ( "--- CFB Mode Processing (using LabRab1 BlockCipher) ---" );
            Console.WriteLine ( $"Using Seed (IV): {seed}" );
            byte[][] resultCfbBlocks = ProcessCFBMode ( cipher , blocks , key , seed );
            byte[] resultCfb = BitConverter.GetBytes ( seed )
                .Concat ( resultCfbBlocks[0] )
                .Concat ( resultCfbBlocks[1] )
                .Concat ( resultCfbBlocks[2] )
                .ToArray ( );
            DisplayResults ( "CFB" , inputString , secret , key , resultCfb );

            Console.WriteLine ( "--- IGE Mode Processing (using LabRab1 BlockCipher) ---" );
            ulong seed1 = seed;
            // Both IGE starting values are the same seed, and the output prefixes both copies,
            // giving 16 + 24 = 40 bytes.
            ulong seed2 = seed;
            Console.WriteLine ( $"Using Seed1={seed1}, Seed2={seed2} for IGE" );
            byte[][] resultIgeBlocks = ProcessIGEMode ( cipher , blocks , key , seed1 , seed2 );
            byte[] resultIge = BitConverter.GetBytes ( seed1 )
                .Concat ( BitConverter.GetBytes ( seed2 ) )
                .Concat ( resultIgeBlocks[0] )
                .Concat ( resultIgeBlocks[1] )
                .Concat ( resultIgeBlocks[2] )
                .ToArray ( );
            DisplayResults ( "IGE" , inputString , secret , key , resultIge );

            Console.WriteLine ( "\nPress any key to exit..." );
            Console.ReadKey ( );
        }

        private static byte[][] ProcessCBCMode ( BlockCipher cipher , byte[][] blocks , uint key , ulong iv )
        {
            // The IV acts as ciphertext zero, and each block is C_i = E(P_i XOR C_{i-1}); the new
            // ciphertext feeds the next block.
            var prevCipherBlock = iv;
            var result = new byte[3][];

            for ( int i = 0 ; i < 3 ; i++ )
            {
                var currentBlock = BitConverter.ToUInt64 ( blocks[i] );
                var xorResult = prevCipherBlock ^ currentBlock;
                var encryptedBlock = cipher.Encrypt ( xorResult , key );
                result[i] = BitConverter.GetBytes ( encryptedBlock );
                prevCipherBlock = encryptedBlock;
            }

            return result;
        }

        private static byte[][] ProcessCFBMode ( BlockCipher cipher , byte[][] blocks , uint key , ulong iv )
        {
            var prevCipherBlock = iv;
            var result = new byte[3][];

            for ( int i = 0 ; i < 3 ; i++ )
            {
                // C_i = E(C_{i-1}) XOR P_i, starting from the IV. The plaintext is never passed to
                // the cipher itself, only XORed with its output.
                var encrypted = cipher.Encrypt ( prevCipherBlock , key );
                var currentPlainBlock = BitConverter.ToUInt64 ( blocks[i] );
                var newCipherBlock = encrypted ^ currentPlainBlock;

                result[i] = BitConverter.GetBytes ( newCipherBlock );
                prevCipherBlock = newCipherBlock;
            }

            return result;
        }

        private static byte[][] ProcessIGEMode ( BlockCipher cipher , byte[][] blocks , uint key , ulong iv1 , ulong iv2 )
        {
            var previousCiphertextBlock = iv1;
            var previousPlaintextBlock = iv2;
            var result = new byte[3][];

            for ( var i = 0 ; i < 3 ; i++ )
            {
                var plainBlock = BitConverter.ToUInt64 ( blocks[i] );
                // C_i = E(P_i XOR C_{i-1}) XOR P_{i-1}, with iv1 as the first previous ciphertext
                // and iv2 as the first previous plaintext. Both chains advance after each block.
                var xorPreviousCipher = previousCiphertextBlock ^ plainBlock;
                var encrypted = cipher.Encrypt ( xorPreviousCipher , key );
                var newCipherBlock = encrypted ^ previousPlaintextBlock;

                result[i] = BitConverter.GetBytes ( newCipherBlock );
                previousCiphertextBlock = newCipherBlock;
                previousPlaintextBlock = plainBlock;
            }

            return result;
        }

        private static void DisplayResults ( string mode , string input , string secret , uint key , byte[] result )
        {
            Console.WriteLine ( $"--- {mode} Mode Results ---" );
            Console.WriteLine ( $"Input String: \"{input}\"" );
            Console.WriteLine ( $"Secret Phrase: \"{secret}\"" );
            Console.WriteLine ( $"Generated Seed/IV (if applicable): Included in hex output below" );
            // Hex with dashes removed gives two characters per byte: 48 for ECB, 64 for CBC and
            // CFB, and 80 for IGE.
            Console.WriteLine ( $"Final Result (hex): {BitConverter.ToString ( result ).Replace ( "-" , "" )}\n" );
            Console.WriteLine ( "------------------------\n" );
        }
    }
}
