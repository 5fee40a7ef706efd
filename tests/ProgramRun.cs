using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Security.Tests
{
    internal static class ProgramRun
    {
        // Starts a program that the build copies beside the tests, writes its input, closes stdin and
        // returns the lines it printed. Its closing Console.ReadKey throws once stdin is redirected,
        // after all output is written, so the run never waits for a key.
        public static string[] Lines(string dll, string input = "")
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            using var process = Process.Start(start);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            _ = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Replace("\r", "").Split('\n');
        }
    }
}
