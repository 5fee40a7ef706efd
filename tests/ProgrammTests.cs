/*
 * Feeds two numbers to Programm and keeps the lines containing "l = ". The first shows the input
 * pair, the second a changed pair, and the third the input pair restored.
 */
using System;
using System.Linq;
using Xunit;

namespace Security.Tests
{
    public class ProgrammTests
    {
        [Fact]
        public void EncryptsAndDecryptsBothBranches()
        {
            var pairs = ProgramRun.Lines("Programm.dll", "123456789\n4000000000\n")
                .Where(line => line.Contains("l = ")).ToArray();

            Assert.Equal(3, pairs.Length);
            Assert.Equal("Ветви: l = 123456789 r = 4000000000", pairs[0]);
            Assert.StartsWith("l = ", pairs[1]);
            Assert.NotEqual("l = 123456789 r = 4000000000", pairs[1]);
            Assert.Equal("l = 123456789 r = 4000000000", pairs[2]);
        }
    }
}
