/*
 * Tests that start the crash reporter's entry point with chosen arguments on its own STA thread,
 * poll the open forms for the window it shows, read that window and then close it on its own
 * thread. Helpers build a temporary log folder, supply the id of a process that has already
 * exited, and read message-box text by reflection; SubmitTests imports them statically. Parallel
 * runs are turned off for the assembly because tests share Application.OpenForms, the current
 * directory and the Config.data file beside the executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Acclimate_Crash_Reporter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrashReporterTests;

/// <summary>Runs Program.Main as the program does, on its own UI thread, and finds the windows it opens.</summary>
public class StartTests
{
    /// <summary>
    /// Uses the resource set named after the CrashReporter type in its assembly, so expected
    /// messages follow the reporter's own localized text.
    /// </summary>
    internal static readonly ResourceManager Resources = new(typeof(CrashReporter));

    internal static Thread Start(params string[] args)
    {
        // The string array is wrapped in an object array so that Invoke passes it as Main's single
        // parameter rather than as the parameter list.
        var main = new Thread(() => typeof(CrashReporter).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        // Windows Forms needs a single-threaded apartment on the thread that runs the message
        // loop.
        main.SetApartmentState(ApartmentState.STA);
        main.Start();
        return main;
    }

    internal static Form WaitForWindow(Thread main)
    {
        // Polls for up to 400 × 50 ms, about 20 seconds, and stops early with null once the Main
        // thread has ended without showing a window.
        for (var i = 0; i < 400 && main.IsAlive; i++)
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
            if (form != null)
                return form;
            Thread.Sleep(50);
        }
        return null;
    }

    /// <summary>The text that Mono's message box window draws; it is held in a private field.</summary>
    internal static string BoxText(Form box) =>
        string.Join("\n", box.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));

    internal static void Close(Form form, Thread main)
    {
        // Close must run on the UI thread that owns the form, so it is marshalled there with
        // Invoke. The call then waits up to 10 seconds for Main to return.
        form.Invoke(new Action(form.Close));
        Assert.True(main.Join(10000), "Main did not return");
    }

    internal static string EndedProcessId()
    {
        // The process has exited before its id is returned, so the id names no running process.
        var process = Process.Start("true");
        process.WaitForExit();
        return process.Id.ToString();
    }

    internal static string LogFolder(params string[] files)
    {
        // The last folder segment "Crash1" is what the window title shows in parentheses. Each
        // file holds "log of " plus its name, so the submit tests can find its Base64 form in the
        // mail.
        var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Crash1");
        foreach (var file in files)
        {
            // Creates parent folders for nested names such as "sub/e.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
            File.WriteAllText(Path.Combine(folder, file), "log of " + file);
        }
        return folder;
    }

    [Fact]
    public void StartFromCrashedProgramListsTopLevelTxtAndDmpFiles()
    {
        // Only a.txt and b.dmp are expected: c.TXT shows that the extension match is
        // case-sensitive, and sub/e.txt shows that subfolders are not searched.
        var folder = LogFolder("a.txt", "b.dmp", "c.TXT", "d.log", "sub/e.txt");
        var main = Start(folder, "Game", EndedProcessId());
        var form = WaitForWindow(main);

        // Comparing bare file names in sorted order makes the check independent of listing order
        // and folder prefix.
        var listed = form.Controls["IncludedFilesList"].Text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        Close(form, main);

        Assert.Equal("Crash-Reporter: Game (Crash1)", form.Text);
        Assert.Equal(new[] { "a.txt", "b.dmp" }, listed.Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void StartWithoutArgumentsOpensNewestCrashLogsFolder()
    {
        // The current directory is root/a/b, two levels below the CrashLogs folder that the
        // reporter is expected to find.
        var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(root, "a", "b"));
        Directory.CreateDirectory(Path.Combine(root, "CrashLogs", "Newer"));
        Directory.CreateDirectory(Path.Combine(root, "CrashLogs", "Older"));
        // Dating Older one day back makes Newer the most recently written folder, which the title
        // must name.
        Directory.SetLastWriteTime(Path.Combine(root, "CrashLogs", "Older"), DateTime.Now.AddDays(-1));
        Directory.SetCurrentDirectory(Path.Combine(root, "a", "b"));

        var main = Start();
        var form = WaitForWindow(main);
        Close(form, main);
        Assert.Equal("Crash-Reporter: TEST-PROJECT (Newer)", form.Text);

        // Once CrashLogs is gone, Main is expected to end without a visible window, so
        // WaitForWindow returns null.
        Directory.Delete(Path.Combine(root, "CrashLogs"), true);
        main = Start();
        Assert.Null(WaitForWindow(main));
    }

    [Fact]
    public void AbortClosesTheWindow()
    {
        var main = Start(LogFolder("a.txt"), "Game", EndedProcessId());
        var form = WaitForWindow(main);

        // The click has to run on the form's UI thread, so it goes through Invoke.
        form.Invoke(new Action(((Button)form.Controls["AbortButton"]).PerformClick));
        Assert.True(main.Join(10000));
        Assert.Empty(Application.OpenForms);
    }

    [Fact]
    public void NonNumericProcessIdShowsExceptionBox()
    {
        // "abc" is not a number, so the expected window is an error box rather than the reporter's
        // window.
        var main = Start(LogFolder("a.txt"), "Game", "abc");
        var box = WaitForWindow(main);

        var text = BoxText(box);
        Close(box, main);

        Assert.IsNotType<CrashReporter>(box);
        Assert.Contains(Resources.GetString("Exception_Msg"), text);
    }
}
