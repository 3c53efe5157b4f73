/*
 * Entry point of a crash reporter started for a crashed program, or by hand for testing. Only one
 * copy runs: a second start brings the first one's window forward and exits. With arguments it
 * takes a crash folder, a project name and the process id, and waits for that process to end;
 * without them it uses the newest folder under a fallback directory. It collects the .txt and .dmp
 * files from the folder, reads the SMTP settings from an encoded file, and shows the report form.
 * Any exception on this path ends in a message box instead of a crash.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Acclimate_Crash_Reporter.Properties;

namespace Acclimate_Crash_Reporter
{
    static class Program
    {
        [DllImport("User32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// Returns another running process with the same name and the same executable path, or
        /// null. The current process is excluded by id, and so is one whose main module cannot be
        /// read (one run by another user or elevation level, or one that has ended).
        /// </summary>
        private static Process? HasPriorProcess()
        {
            var curr = Process.GetCurrentProcess();

            return Process.GetProcessesByName(curr.ProcessName)
                .FirstOrDefault(p =>
                {
                    try
                    {
                        return p.Id != curr.Id && p.MainModule.FileName == curr.MainModule.FileName;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });
        }

        /// <summary>
        /// Relative to the current directory, which is only moved to the executable's folder when
        /// arguments are given.
        /// </summary>
        private static readonly string FALLBACK_DIRECTORY = "../../CrashLogs";

        /// <summary>
        /// Compared exactly with Path.GetExtension, so ".TXT" or ".log" files are not attached.
        /// </summary>
        private static readonly string[] ALLOWED_EXTENSIONS = new[]
        {
            ".txt",
            ".dmp"
        };

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var prior = HasPriorProcess();

            if (prior != null)
            {
                // The new process exits at once, leaving the running reporter in front.
                SwitchToThisWindow(prior.MainWindowHandle, true);
                return;
            }


            ResourceManager resources = new ResourceManager(typeof(CrashReporter));
            try
            {
                String? path = null;
                String project;
                if (args.Length > 0)
                {
                    // Makes "Config.data" and relative paths resolve next to the executable
                    // instead of the caller's directory.
                    Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
                    path = args[0];
                    // Expects three arguments; with fewer, the index or parse exception reaches
                    // the outer catch and is shown in a message box.
                    project = args[1];
                    // Drops the first and last characters, assuming a closing quote as well.
                    if (path.StartsWith("\""))
                        path = path.Substring(1, path.Length - 2);

                    int prcID = int.Parse(args[2]);
                    try
                    {
                        var process = Process.GetProcessById(prcID);
                        // Polls every 50 ms until the crashed process has ended, so the report is
                        // built afterwards; an unknown id throws in GetProcessById and the wait is
                        // skipped.
                        while (!process.HasExited)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    project = "TEST-PROJECT";
                    if (Directory.Exists(FALLBACK_DIRECTORY))
                    {
                        // Picks the subdirectory with the latest write time; none leaves path
                        // null.
                        path = Directory.EnumerateDirectories(FALLBACK_DIRECTORY, "*", SearchOption.TopDirectoryOnly)
                            .OrderByDescending(d => Directory.GetLastWriteTime(d)).FirstOrDefault();
                    }
                    if (String.IsNullOrEmpty(path))
                    {
                        // Without a folder to report there is nothing to show, so the program ends
                        // silently.
                        return;
                    }
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);


                var files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                    .Where(f => ALLOWED_EXTENSIONS.Contains(Path.GetExtension(f)))
                    .ToArray();
                // TrimEnd keeps a trailing backslash from yielding an empty folder name, so
                // "C:\Logs\run7\" with project "Game" gives "Game (run7)".
                var contextName = project + " (" + Path.GetFileName(path.TrimEnd('\\')) +
                                  ")";
                var config = GetConfig();
                Application.Run(new CrashReporter(resources, contextName, files, config));
            }
            catch (Exception e)
            {
                String? exceptionMessage = null;
                try
                {
                    // The lookup itself may fail, so it is guarded and the fixed English text is
                    // used when it fails or comes back empty.
                    exceptionMessage = resources.GetString("Exception_Msg");
                }
                catch (Exception)
                {
                }
                if (string.IsNullOrEmpty(exceptionMessage))
                {
                    exceptionMessage =
                        "The application ended unexpectedly, but there was a problem with the automatic crash-reporter. Please report this to the developer";
                }

                System.Windows.Forms.MessageBox.Show(exceptionMessage + ":\n\n" + e.Message);
            }
        }

        /// <summary>
        /// Without "Config.data", returns a default config with null strings, port 0 and SSL off.
        /// </summary>
        private static UserConfig GetConfig()
        {
            if (File.Exists("Config.data"))
            {
                var content = File.ReadAllBytes("Config.data");
                StringBuilder builder = new StringBuilder(content.Length);
                for (int i = 0; i < content.Length; i++)
                {
                    // Each byte is reduced by its index plus 100 and wrapped to a byte: 165 at
                    // index 0 gives 65, and 50 at index 200 gives -250, which wraps to 6.
                    var val = content[i] - (i + 100);
                    builder.Append((char)(byte)val);
                }

                var lines = builder.ToString().Split('\n');
                var dataFormat = lines[0].SplitSingle(' ');
                if (dataFormat[0] != "AcclimateCrashReporter")
                {
                    throw new FileFormatException("Invalid format '" + dataFormat[0] +
                                                  "' for crash-reporter file.");
                }

                var version = int.Parse(dataFormat[1]);
                if (version != 1)
                {
                    throw new FileFormatException(
                        $"Unsupported version '{version}' for crash-reporter file. Only supports version 1.");
                }

                var smtpFormat = lines[1].SplitSingle(' ');

                return new UserConfig
                {
                    smtpServer = smtpFormat[0],
                    smtpPort = int.Parse(smtpFormat[1]),
                    useSSL = int.Parse(smtpFormat[2]) != 0,
                    senderMail = lines[2],
                    senderPassword = lines[3],
                    receiverMail = lines[4]
                };
            }

            return new UserConfig();
        }

        private static string[] SplitSingle(this string s, Char c)
        {
            return s.Split(c);
        }
    }
}
