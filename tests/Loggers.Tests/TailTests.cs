/*
 * Checks that TailLogFile starts an external tail process with an error filter on the given file.
 * The test finds that process by scanning /proc for a command line containing the unique temp file
 * name, kills every match, and then requires exactly one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Belveza.Diagnostics.Loggers.Log4j;
using Xunit;

namespace Loggers.Tests
{
    public class TailTests
    {
        [Fact]
        public void TailLogFileStartsTailNetOnTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "tail-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(file, "start\n");

            Log4jUtils.TailLogFile(file, "ERROR");
            // Gives the started process time to appear before /proc is scanned.
            Thread.Sleep(1000);

            // The started process is found by its command line (Linux /proc).
            var started = Directory.GetDirectories("/proc").Select(d => new { Pid = Path.GetFileName(d), Cmd = ReadCmdLine(d) })
                .Where(p => p.Pid.All(char.IsDigit) && p.Cmd.Contains(file)).ToArray();
            foreach (var p in started)
                Process.GetProcessById(int.Parse(p.Pid)).Kill();
            Assert.Contains("TailNet.exe -f -filter ERROR " + file, Assert.Single(started).Cmd);
        }

        private static string ReadCmdLine(string dir)
        {
            try
            {
                // cmdline separates arguments with NUL bytes; a process that ends meanwhile or
                // cannot be read yields an empty string, so it never matches.
                return File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ');
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
