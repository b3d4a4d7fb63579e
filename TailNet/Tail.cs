/*
 * Follows a growing text file from the command line and prints the lines appended after it starts.
 * Main takes the file name from the last argument and an optional comma-separated filter, then
 * runs Tail.DoTail on a separate thread. Ctrl+C reaches the same Tail through the static field and
 * calls Shutdown. DoTail polls every 100 ms: each poll opens the file, prints whatever lies beyond
 * the remembered byte offset, closes it again and carries the offset to the next poll. When a
 * filter is set, a line must contain every filter term, and continuation lines share the fate of
 * the line before them.
 */
using System;
using System.IO;
using System.Threading;

namespace TailNet
{
    class Program
    {
        /// <summary>
        /// Set from the worker thread once the Tail exists, so that the Ctrl+C handler can reach
        /// it.
        /// </summary>
        private static Tail m_tail;

        static void Main(string[] args)
        {
            string fileName = null;
            string[] filterArray = null;
            bool keepOpen = false;

            if (args.Length > 0)
            {
                // The last argument is always taken as the file name, whatever switches come
                // before it; for example "-f app.log" tails app.log.
                fileName = args[args.GetUpperBound(0)];
            }

            for (int i = 0; i < args.Length; i++)
            {
                string argument = args[i];

                // Strips one leading slash and up to two dashes, so "/f", "-f" and "--f" all
                // become "f", and "--Filter" becomes "filter" after lowercasing.
                if (argument.StartsWith("/"))
                    argument = argument.Substring(1);
                if (argument.StartsWith("-"))
                    argument = argument.Substring(1);
                if (argument.StartsWith("-"))
                    argument = argument.Substring(1);

                argument = argument.ToLower();

                if (argument == "f")
                {
                    keepOpen = true;
                }
                else if (argument == "filter")
                {
                    // The filter value is the next argument, consumed here by advancing i;
                    // "ERROR,Db" yields the two terms ERROR and Db.
                    filterArray = args[++i].Split(',');
                }
            }

            Console.WriteLine("Tailing on file: " + fileName);

            if (filterArray != null)
            {
                Console.WriteLine("Filtering: " + String.Join(", ", filterArray));
            }

            Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

            // Main returns right after starting this thread, and the process stays alive while the
            // thread runs its tail loop.
            Thread thread = new Thread(() =>
            {
                using (Tail t = new Tail(fileName, filterArray, null))
                {
                    m_tail = t;
                    t.DoTail();

                }
             });
            thread.Start();
        }

        static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            // Signals the tail loop to end; the using block on the worker thread then disposes the
            // Tail.
            m_tail.Shutdown();
        }
    }

    public class Tail : IDisposable
    {
        /// <summary>
        /// Lets Shutdown wake a pending 100 ms wait early instead of letting it run to its timeout.
        /// </summary>
        AutoResetEvent m_shutdownEvent = new AutoResetEvent(false);

        string[] m_filterArray = null;
        TextWriter m_writer = null;
        string m_fileName = null;

        bool m_shutdown = false;
        /// <summary>
        /// True only when output goes to the console, and it gates the colouring of lines.
        /// </summary>
        bool m_isConsole = false;

        System.ConsoleColor m_defaultColor = ConsoleColor.Black;

        /// <summary>
        /// Records whether the most recent ordinary line was filtered out. It is a field so that
        /// continuation lines at the start of a later pass still follow that decision.
        /// </summary>
        bool lastLineSkipped = false;

        public Tail(string fileName, string[] filterArray, TextWriter writer)
        {
            m_fileName = fileName;
            m_filterArray = filterArray;

            // A null writer selects console output, which also turns on line colouring.
            if (writer == null)
            {
                m_writer = Console.Out;
                m_isConsole = true;
                m_defaultColor = Console.BackgroundColor;
            }
            else
            {
                m_writer = writer;
            }
        }



        public string[] FilterArray { get; set; }

        public TextWriter Writer { get; set; }

        /// <summary>
        /// Stop reading file
        /// </summary>
        public void Dispose()
        {
            // Only sets the flag and does not signal the event, so a running loop notices it at
            // its next 100 ms check.
            m_shutdown = true;
        }


        /// <summary>
        /// Performs the actual tailing using the file specified
        /// in the constructor.
        /// </summary>
        public void DoTail()
        {
            DoTail(m_fileName);
        }


        /// <summary>
        /// Reads the last lines of the file.  Note if file mode is not keep open the file is opened and closed each time.
        /// Otherwise one handle is kept open.
        /// </summary>
        /// <param name="fileName">File Name to read from</param>
        /// <param name="lastMaxOffset">Maximum file offset</param>
        /// <param name="keepOpen">File is either closed each time (open on every read) keepOpen is false</param>
        void  readTail(string fileName, ref long lastMaxOffset, bool keepOpen = false)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024 * 32, FileOptions.Asynchronous))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // A negative offset means nothing has been read yet, so the first pass starts at
                    // the current end of the file and prints only lines written after that point.
                    // An offset past the end means the file was truncated or replaced, so reading
                    // restarts from the beginning.
                    if (lastMaxOffset < 0)
                        lastMaxOffset = reader.BaseStream.Length;
                    else if (lastMaxOffset > reader.BaseStream.Length)
                        lastMaxOffset = 0;

                    // Each iteration first waits 100 ms; a Shutdown signal makes WaitOne return
                    // true and ends the loop at once.
                    while (!m_shutdownEvent.WaitOne(100) && !m_shutdown)
                    {
                        // With keepOpen false, as DoTail calls it, a pass that finds no new bytes
                        // just closes the file and returns to the outer poll.
                        if (reader.BaseStream.Length == lastMaxOffset)
                        {
                            if (!keepOpen)
                            {
                                break;
                            }
                        }
                        else
                        {
                            reader.BaseStream.Seek(lastMaxOffset, SeekOrigin.Begin);
                            string line = string.Empty;

                            while ((line = reader.ReadLine()) != null)
                            {
                                bool skipLine = false;

                                if (m_filterArray != null)
                                {
                                    int matchCounter = 0;

                                    // Check against stack trace or exception 
                                    {
                                        // Lines starting with a tab or containing "Exception:" are
                                        // treated as stack trace or exception text and take the
                                        // skip decision of the last ordinary line, so a kept error
                                        // keeps its trace and a dropped one drops it.
                                        if (!line.StartsWith("\t") && !line.Contains("Exception:"))
                                        {
                                            foreach (string itemToFind in m_filterArray)
                                            {
                                                if (line.Contains(itemToFind))
                                                {
                                                    matchCounter++;
                                                }
                                            }

                                            // A line is kept only when every filter term occurs in
                                            // it. With the terms ERROR and Db, "ERROR Db timeout"
                                            // is kept and "ERROR disk full" is skipped (1 match of
                                            // 2).
                                            if (matchCounter != m_filterArray.Length)
                                            {
                                                skipLine = true;

                                                lastLineSkipped = true;
                                            }
                                            else
                                            {
                                                lastLineSkipped = false;
                                            }
                                        }
                                        else
                                        {
                                            skipLine = lastLineSkipped;
                                        }
                                    }
                                }

                                if (!skipLine)
                                {
                                    if (m_isConsole)
                                    {
                                        // ERROR takes precedence over WARN when a line has both;
                                        // any other line restores the default colours.
                                        if (line.Contains("ERROR"))
                                            Console.ForegroundColor = ConsoleColor.Red;
                                        else if (line.Contains("WARN"))
                                            Console.ForegroundColor = ConsoleColor.Yellow;
                                        else
                                            Console.ResetColor();
                                    }

                                    m_writer.WriteLine(line);
                                }
                            }

                            // After ReadLine returns null the reader has consumed the stream to
                            // its end, so this position becomes the starting offset of the next
                            // pass.
                            lastMaxOffset = reader.BaseStream.Position;

                            if (!keepOpen)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Tails the given file, writing new lines to the writer
        /// until shutdown is requested.
        /// </summary>
        /// <param name="fileName">Name of the file to tail</param>
        public void DoTail(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("Parameter fileName cannot be empty");

            // A value of -1 tells readTail to start at the current end, so content already in the
            // file is not printed.
            long lastMaxOffset = -1;

            do
            {
                try
                {
                    // A missing file is simply polled again, so tailing can begin before the file
                    // is created.
                    if (File.Exists(fileName))
                    {
                        readTail(fileName, ref lastMaxOffset);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a pass, such as the file being deleted mid-read, is caught so
                    // that polling continues.
                    string msg = ex.ToString();
                }
            } while (!m_shutdownEvent.WaitOne(100) && !m_shutdown);
        }


        /// <summary>
        /// Shutdown Method.
        /// Call to shutdown the tailing process and close all the
        /// open file handles.
        /// </summary>
        public void Shutdown()
        {
            // Both steps are needed: both loops check the flag, while the auto-reset event wakes
            // only one WaitOne and is then cleared.
            m_shutdown = true;
            m_shutdownEvent.Set();
        }
    }
}
