/*
 * Checks SecureCryptoApp by running it once through the CryptoRun fixture and reading values from
 * its printed lines by prefix. The tests check that the printed derived key equals
 * GTHashAlgorithm's hash of "password", that GTHashAlgorithm and FeistelNetwork hash the same text
 * alike, and that an empty secret is rejected. They also decrypt each mode's hex output with
 * BlockCipher and compare it with the printed input string.
 */
using System;
using System.Linq;
using System.Text;
using LabRab1;
using LabRab2;
using Xunit;

namespace Security.Tests
{
    // One run of SecureCryptoApp, shared by the tests of its output.
    public class CryptoRun
    {
        public CryptoRun()
        {
            // The code pages provider must be registered before
            // Encoding.GetEncoding("Windows-1251") is called in ModeOutputDecryptsToTheInput.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Lines = ProgramRun.Lines("SecureCryptoApp.dll");
        }

        public string[] Lines { get; }

        // What follows prefix on the first line that starts with it, at or after the line that
        // starts with after.
        public string Value(string prefix, string after = "")
        {
            // With no line matching after, FindIndex gives -1 and Skip(-1) skips nothing, so the
            // search starts at the top; an empty after matches the first line.
            var from = Array.FindIndex(Lines, line => line.StartsWith(after, StringComparison.Ordinal));
            // First throws InvalidOperationException when no line has the prefix, so a missing
            // value fails the test.
            return Lines.Skip(from).First(line => line.StartsWith(prefix, StringComparison.Ordinal))
                .Substring(prefix.Length);
        }
    }

    public class CryptoProcessorTests : IClassFixture<CryptoRun>
    {
        private readonly CryptoRun run;

        public CryptoProcessorTests(CryptoRun run)
        {
            this.run = run;
        }

        [Fact]
        public void DerivedKeyIsTheHashOfTheSecret()
        {
            Assert.Equal(new GTHashAlgorithm().ComputeHash("password").ToString(),
                run.Value("Derived Key (from hash sum): "));
        }

        [Theory]
        [InlineData("Hello, world")]
        [InlineData("Секретная фраза")]
        public void HashVersionsAgree(string data)
        {
            Assert.Equal(new GTHashAlgorithm().ComputeHash(data), new FeistelNetwork().ComputeHash(data));
        }

        [Fact]
        public void EmptySecretIsRejected()
        {
            Assert.Throws<ArgumentException>(() => new GTHashAlgorithm().ComputeHash(""));
        }

        [Theory]
        [InlineData("ECB")]
        [InlineData("CBC")]
        [InlineData("CFB")]
        [InlineData("IGE")]
        public void ModeOutputDecryptsToTheInput(string mode)
        {
            var key = uint.Parse(run.Value("Derived Key (from hash sum): "));
            var input = run.Value("Input String: ").Trim('"');
            var expected = new byte[24];
            // The input is cut or zero-padded to exactly 24 bytes, three 8-byte blocks: a 10-byte
            // input leaves bytes 10 to 23 at zero.
            Encoding.GetEncoding("Windows-1251").GetBytes(input).Take(24).ToArray().CopyTo(expected, 0);
            var bytes = Convert.FromHexString(run.Value("Final Result (hex): ", $"--- {mode} Mode Results ---"));
            // Each 8 bytes become one 64-bit block in machine byte order; trailing bytes short of
            // 8 are dropped.
            var c = Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToUInt64(bytes, i * 8)).ToArray();

            // The output starts with the vectors: none for ECB, C[-1] for CBC and CFB, C[-1] and
            // P[-1] for IGE.
            var vectors = mode == "ECB" ? 0 : mode == "IGE" ? 2 : 1;
            // For IGE this means 5 blocks, 40 bytes or 80 hex digits.
            Assert.Equal(vectors + 3, c.Length);
            var cipher = new BlockCipher();
            var previousCipher = vectors > 0 ? c[0] : 0;
            var previousPlain = vectors > 1 ? c[1] : 0;
            var plain = new byte[24];
            for (var i = 0; i < 3; i++)
            {
                var block = c[vectors + i];
                // CBC gives P = D(C) xor C[i-1], CFB gives P = E(C[i-1]) xor C, and IGE gives P =
                // D(C xor P[i-1]) xor C[i-1].
                var p = mode switch
                {
                    "ECB" => cipher.Decrypt(block, key),
                    "CBC" => cipher.Decrypt(block, key) ^ previousCipher,
                    "CFB" => cipher.Encrypt(previousCipher, key) ^ block,
                    _ => cipher.Decrypt(block ^ previousPlain, key) ^ previousCipher,
                };
                BitConverter.GetBytes(p).CopyTo(plain, i * 8);
                // ECB ignores these chaining values.
                previousCipher = block;
                previousPlain = p;
            }

            Assert.Equal(expected, plain);
        }
    }
}
