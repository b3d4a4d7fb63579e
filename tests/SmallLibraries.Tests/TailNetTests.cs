/*
 * Runs TailNet both as a mono process and as an in-process Tail. It appends lines to a temporary
 * file while the file is watched, then checks the printed text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SmallLibraries.Tests
{
    public class TailNetTests
    {
        [Fact]
        public void PrintsAppendedLinesHoldingEveryFilterWordWithTheirStackTraces()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "old ERROR db line\n");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TailNet.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" -f -filter ERROR,db \"" + file + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(psi))
            {
                string output = "";
                // Output arrives on another thread, so the appends and the final reads lock the
                // same object.
                process.OutputDataReceived += (s, e) => { lock (psi) output += e.Data + "\n"; };
                process.BeginOutputReadLine();
                // Gives the tail time to start, so only the lines appended later count as new and
                // the old line stays unprinted.
                Thread.Sleep(1500);
                // Only "ERROR in db" holds both filter words, and the tab-indented line after it
                // is printed with it. The INFO line, its trace and the ui line are dropped.
                File.AppendAllText(file, "ERROR in db\n\tat Db.Open()\nINFO db ok\n\tat Db.Skipped()\nERROR in ui\n");
                Thread.Sleep(2000);
                process.Kill();
                process.WaitForExit();
                lock (psi)
                {
                    Assert.Contains("ERROR in db", output);
                    Assert.Contains("\tat Db.Open()", output);
                    Assert.DoesNotContain("old ERROR", output);
                    Assert.DoesNotContain("INFO db ok", output);
                    Assert.DoesNotContain("Db.Skipped", output);
                    Assert.DoesNotContain("ERROR in ui", output);
                }
            }
            File.Delete(file);
        }

        [Fact]
        public void LinesWrittenToAnEmptyFileAreNotLost()
        {
            // GetTempFileName leaves an empty file, so the tail starts at length zero.
            string file = Path.GetTempFileName();
            var writer = new StringWriter();
            var tail = new TailNet.Tail(file, null, writer);
            var thread = new Thread(() => tail.DoTail());
            thread.Start();
            Thread.Sleep(500);
            File.AppendAllText(file, "first\nsecond\n");
            Thread.Sleep(1000);
            // Shutdown ends DoTail, which lets Join return.
            tail.Shutdown();
            thread.Join();
            Assert.Equal("first" + Environment.NewLine + "second" + Environment.NewLine, writer.ToString());
            File.Delete(file);
        }
    }
}
