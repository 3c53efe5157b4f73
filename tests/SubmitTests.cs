/*
 * Exercises the Submit button end to end. Each test writes Config.data in its encoded form, may
 * start a local SMTP server process that stores every message it receives as a file, and launches
 * the reporter. It then fills the message and e-mail fields, clicks Submit and checks both the
 * resulting box and the stored mail. Failures come from a server that is not running, an
 * attachment deleted after the window lists it, or a bad config header.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static CrashReporterTests.StartTests;

namespace CrashReporterTests;

/// <summary>Submit through the SMTP stand-in (Debian's python3-aiosmtpd), with Config.data where Main reads it.</summary>
public class SubmitTests
{
    /// <summary>
    /// The port is chosen once for the class and shared by every config written and every server
    /// started.
    /// </summary>
    private static readonly int Port = FreePort();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test reads only the mail stored under
    /// its own folder.
    /// </summary>
    private readonly string m_maildir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    private static int FreePort()
    {
        // Binding to port 0 lets the operating system pick a free port. The listener is stopped
        // right away so that the server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Writes Config.data next to the executable in its format: byte i is the character plus i + 100.</summary>
    private static void WriteConfig(string header, int port = 0)
    {
        // The lines are the header, address with port, sender, a fourth line and receiver. Sender
        // and receiver reappear in the From and To headers asserted below.
        var text = header + "\n127.0.0.1 " + port + " 0\nsender@localhost\nsecret\nreceiver@localhost";
        // Worked example: 'A' (65) at index 0 becomes 165. The cast wraps past 255, so 'r' (114)
        // at index 60 gives 274, stored as 18.
        var bytes = text.Select((c, i) => (byte)(c + i + 100)).ToArray();
        File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Config.data"), bytes);
    }

    private Process StartServer()
    {
        // The aiosmtpd Mailbox handler stores each received message as a file under the folder's
        // "new" subfolder, which Received reads.
        var server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
            $"-m aiosmtpd -n -l 127.0.0.1:{Port} -c aiosmtpd.handlers.Mailbox {m_maildir}") { UseShellExecute = false });
        // Retries a connection every 100 ms, up to 100 times, until the port accepts. A refused
        // connection raises SocketException.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", Port).Close();
                return server;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("the SMTP stand-in did not start");
    }

    /// <summary>
    /// With no "new" folder, no mail has arrived, so the result is empty.
    /// </summary>
    private string[] Received() =>
        Directory.Exists(Path.Combine(m_maildir, "new"))
            ? Directory.GetFiles(Path.Combine(m_maildir, "new")).Select(File.ReadAllText).ToArray()
            : new string[0];

    /// <summary>Types the texts into the window, clicks Submit and returns the title and text of the box that follows.</summary>
    private static (string, string) Submit(Thread main, Form form, string message, string email)
    {
        // BeginInvoke is used because the click leads to a modal box that blocks the UI thread. A
        // synchronous Invoke would not return until that box is closed, and closing it is this
        // thread's job.
        form.BeginInvoke(new Action(() =>
        {
            form.Controls["MessageBox"].Text = message;
            form.Controls["EmailBox"].Text = email;
            ((Button)form.Controls["SubmitButton"]).PerformClick();
        }));
        Form box = null;
        for (var i = 0; i < 400 && box == null; i++, Thread.Sleep(50))
            box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
        var shown = (box.Text, BoxText(box));
        // Close also waits for Main to return, so these tests expect the reporter to exit once the
        // result box is dismissed.
        Close(box, main);
        return shown;
    }

    [Fact]
    public void SubmitMailsReportWithFilesAttached()
    {
        WriteConfig("AcclimateCrashReporter 1", Port);
        using var server = StartServer();
        var main = Start(LogFolder("a.txt", "b.dmp"), "Game", EndedProcessId());
        var (title, text) = Submit(main, WaitForWindow(main), "It froze on load", "user@example.org");
        // The stored mail files remain on disk after the server is killed.
        server.Kill();

        Assert.Equal(Resources.GetString("Success_MsgTitle"), title);
        Assert.Contains(Resources.GetString("Success_MsgText"), text);
        var mail = Assert.Single(Received());
        Assert.Contains("Subject: Crashreport (Game (Crash1))", mail);
        Assert.Contains("From: \"CrashReporter\" <sender@localhost>", mail);
        Assert.Contains("To: receiver@localhost", mail);
        Assert.Contains("It froze on load", mail);
        Assert.Contains("E-Mail: user@example.org", mail);
        foreach (var file in new[] { "a.txt", "b.dmp" })
        {
            Assert.Contains("attachment; filename=" + file, mail);
            // Each attachment's content is the ASCII text written by LogFolder, expected here in
            // Base64.
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("log of " + file)), mail);
        }
    }

    [Theory]
    [InlineData(false, "")]
    [InlineData(true, "b.dmp")]
    public void FailedSubmitShowsFailureBoxAndSendsNothing(bool serverRunning, string error)
    {
        WriteConfig("AcclimateCrashReporter 1", Port);
        // A null resource is allowed in a using declaration, so the no-server case needs no
        // separate branch.
        using var server = serverRunning ? StartServer() : null;
        var folder = LogFolder("a.txt", "b.dmp");
        var main = Start(folder, "Game", EndedProcessId());
        var form = WaitForWindow(main);
        // b.dmp is deleted after the window has listed it, so attaching it is expected to fail
        // with its name in the error. With no server, the expected error is empty and only the
        // failure box is checked.
        File.Delete(Path.Combine(folder, "b.dmp"));
        var (title, text) = Submit(main, form, "msg", "mail");
        server?.Kill();

        Assert.Equal(Resources.GetString("Failure_MsgTitle"), title);
        Assert.Contains(Resources.GetString("Failure_MsgText1") + ":\n\n", text);
        Assert.Contains(error, text);
        Assert.Empty(Received());
    }

    [Theory]
    [InlineData("CrashReporter 1", "Invalid format 'CrashReporter'")]
    [InlineData("AcclimateCrashReporter 2", "Unsupported version '2'")]
    public void BadConfigShowsExceptionBox(string header, string error)
    {
        // Port 0 is enough because a bad header is expected to stop the reporter before any
        // sending.
        WriteConfig(header);
        var main = Start(LogFolder("a.txt"), "Game", EndedProcessId());
        var box = WaitForWindow(main);
        var text = BoxText(box);
        Close(box, main);
        // A valid config is written back so that tests run later in the same output folder start
        // from a working file.
        WriteConfig("AcclimateCrashReporter 1");

        Assert.IsNotType<Acclimate_Crash_Reporter.CrashReporter>(box);
        // The expected box text is Exception_Msg, then ":\n\n", then the reporter's error text.
        Assert.Contains(Resources.GetString("Exception_Msg") + ":\n\n" + error, text);
    }
}
