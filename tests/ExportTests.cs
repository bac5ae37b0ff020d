/*
 * Drives MainForm and its MainGenerator end to end against a fresh temporary folder of .url
 * shortcut files, then checks the HTML page the export writes into the current directory. The
 * constructor builds the folder and shows the form, and Dispose undoes both. The export runs off
 * the test thread, so each test pumps the message loop with PumpUntil until a visible signal
 * changes, such as the status bar hiding, a finished event or a flag set in a handler. A static
 * handler records any crash on the worker thread so the tests can assert that none happened.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FavoritesExport;
using Xunit;

public class ExportTests : IDisposable
{
    /// <summary>
    /// A unique folder per test instance keeps the shortcuts and page of one test away from every
    /// other test.
    /// </summary>
    readonly string mRoot = Path.Combine(Path.GetTempPath(), "fav-" + Guid.NewGuid().ToString("N"));
    readonly MainForm mForm = new MainForm();
    readonly string mPagePath;

    // The test host keeps running after an exception on the worker thread, which would end
    // the program, so such exceptions are recorded here.
    static object sUnhandled;

    static ExportTests()
    {
        // Registered once for the class, and sUnhandled is never cleared, so a crash seen in one
        // test also fails the later tests that check it.
        AppDomain.CurrentDomain.UnhandledException += (s, e) => sUnhandled = e.ExceptionObject;
    }

    public ExportTests()
    {
        Directory.CreateDirectory(mRoot);
        mPagePath = Path.Combine(mRoot, "bookmarks.html");
        // The page is written to the current directory.
        Environment.CurrentDirectory = mRoot;
        // A control reports Visible as false while its form is hidden, so the status bar checks
        // only work once the form is shown.
        mForm.Show();
    }

    public void Dispose()
    {
        mForm.Dispose();
        // The current directory is moved off mRoot first, because Windows refuses to delete a
        // folder that is a process's current directory.
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(mRoot, true);
    }

    static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    T Find<T>(string name) where T : Control
    {
        // The search is recursive, and Single throws if the name is missing or matches more than
        // one control.
        return (T)mForm.Controls.Find(name, true).Single();
    }

    static void PumpUntil(Func<bool> done)
    {
        // The wait is capped at 20 seconds; the final Assert evaluates done again, so a timeout
        // fails the test instead of hanging it.
        var end = DateTime.Now.AddSeconds(20);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        Assert.True(done());
    }

    string Page
    {
        // The page is UTF-16, which matches the FF FE byte-order mark checked in the first test.
        get { return File.ReadAllText(mPagePath, Encoding.Unicode); }
    }

    string WriteShortcuts()
    {
        var src = Path.Combine(mRoot, "src");
        // With 300 files, a stop at the first progress update leaves most of the links unwritten.
        for (var i = 0; i < 300; i++)
            Write(Path.Combine(src, "f" + i + ".url"), "URL=http://e/" + i + "\r\n");
        return src;
    }

    // Stopped at the first progress update, while the worker waits for it to be handled.
    void AssertPartialPage()
    {
        var page = Page;
        // Even a stopped export must close the table and document.
        Assert.EndsWith("</TABLE></BODY></HTML>", page.TrimEnd());
        // Split returns one more piece than there are matches, so this counts links; 1 to 10 of
        // 300 shows the export wrote some and then stopped early.
        Assert.InRange(page.Split(new[] { "<a href" }, StringSplitOptions.None).Length - 1, 1, 10);
    }

    [Fact]
    public void GenerateWritesAHeadingPerFolderAndALinkPerShortcut()
    {
        var src = Path.Combine(mRoot, "src");
        Write(Path.Combine(src, "News.url"), "[InternetShortcut]\r\nURL=http://a/?x=1&y=\"2\"\r\n");
        Write(Path.Combine(src, "Work", "A <b>.url"), "[InternetShortcut]\r\nurl=http://w/\r\n");
        Write(Path.Combine(src, "Work", "Deep", "D.url"), "URL=http://d/\r\n");
        Write(Path.Combine(src, "Work", "NoLink.url"), "[InternetShortcut]\r\nIconIndex=0\r\n");
        Find<TextBox>("textPath").Text = src;

        Find<Button>("btnGenerate").PerformClick();
        // The click shows the status bar at once, and the bar hides again when the export ends.
        Assert.True(Find<StatusStrip>("statusBar").Visible);
        PumpUntil(() => !Find<StatusStrip>("statusBar").Visible);

        var page = Page;
        Assert.Equal(new byte[] { 0xFF, 0xFE }, File.ReadAllBytes(mPagePath).Take(2));
        // Root shortcuts go under Uncategorized and subfolders are headed by their slash path from
        // the source. In an href, & and quotes are escaped; in a name, angle brackets are escaped.
        var order = new[] {
            ">Uncategorized<", "<a href=\"http://a/?x=1&amp;y=&quot;2&quot;\">News</a>",
            ">/Work<", "<a href=\"http://w/\">A &lt;b&gt;</a>", ">/Work/Deep<", "<a href=\"http://d/\">D</a>",
            "</TABLE></BODY></HTML>" };
        var positions = order.Select(s => page.IndexOf(s)).ToArray();
        Assert.DoesNotContain(-1, positions);
        // Equal to its own sorted copy means the fragments appear in exactly this order.
        Assert.Equal(positions.OrderBy(p => p), positions);
        Assert.DoesNotContain("NoLink", page);
    }

    [Fact]
    public void StopEndsTheExportAndReportsThePartialPage()
    {
        var generator = new MainGenerator();
        mForm.Controls.Add(generator);
        var stopped = false;
        string finished = null;
        // The flag makes sure Stop is called only from the first update, even if more updates
        // arrive.
        generator.ProgressChanged += (s, e) => { if (!stopped) { stopped = true; generator.Stop(); } };
        generator.GenerationFinished += (s, e) => finished = (string)s;

        generator.Start(WriteShortcuts());
        PumpUntil(() => finished != null);

        Assert.Equal(mPagePath, finished);
        AssertPartialPage();
    }

    [Fact]
    public void CloseStopsTheExportAndClosesThePage()
    {
        var closed = false;
        mForm.Controls.OfType<MainGenerator>().Single().ProgressChanged += (s, e) =>
        {
            if (!closed) { closed = true; Find<Button>("btnClose").PerformClick(); }
        };
        Find<TextBox>("textPath").Text = WriteShortcuts();
        Find<Button>("btnGenerate").PerformClick();
        PumpUntil(() => closed);
        Assert.True(mForm.IsDisposed);

        // The worker may still hold the page open, so an IOException counts as not finished yet.
        PumpUntil(() => { try { return Page.Contains("</HTML>"); } catch (IOException) { return false; } });
        // Time for the worker to report the page to the closed form.
        Thread.Sleep(500);
        Assert.Null(sUnhandled);
        AssertPartialPage();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void APageOrFolderThatCannotBeUsedEndsTheExportWithAMessage(bool pageBlocked)
    {
        var src = Path.Combine(mRoot, "src");
        Write(Path.Combine(src, "A.url"), "URL=http://a/\r\n");
        Write(Path.Combine(src, "Work", "W.url"), "URL=http://w/\r\n");
        // A directory with the page's name makes the page impossible to create.
        if (pageBlocked)
            Directory.CreateDirectory(mPagePath);
        else
            // The subfolder is gone by the time the export reaches it.
            mForm.Controls.OfType<MainGenerator>().Single().ProgressChanged +=
                (s, e) => Directory.Delete(Path.Combine(src, "Work"), true);
        // The message box runs its own loop, in which this timer closes it.
        Form box = null;
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // Any open form other than mForm is taken to be the message box.
            var open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != mForm);
            if (open != null) { box = open; open.Close(); }
        };
        timer.Start();
        Find<TextBox>("textPath").Text = src;

        Find<Button>("btnGenerate").PerformClick();
        PumpUntil(() => !Find<StatusStrip>("statusBar").Visible);
        timer.Dispose();

        Assert.NotNull(box);
        Assert.Null(sUnhandled);
        if (!pageBlocked)
            Assert.EndsWith(">/Work</TD></TR>" + Environment.NewLine + "</TABLE></BODY></HTML>", Page.TrimEnd());
    }
}
