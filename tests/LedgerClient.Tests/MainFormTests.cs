using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LedgerClient.Tests;

// Every window runs on one UI thread, as Mono's Windows Forms wants; a test posts to it and polls.
public sealed class MainFormTests : IDisposable
{
    private const int Port = 48765;
    private const string HomeText = "LF-1001 Sealed envelope";
    private const string AboutPageText = "A fixture instance for testers";
    private static readonly string _here = AppDomain.CurrentDomain.BaseDirectory;
    private static readonly Control _ui = StartUi();
    private Process? _server;
    private MainForm? _form;

    public MainFormTests() => Environment.SetEnvironmentVariable("WEBVIEW2_HOST_MAP", $"{Brand.FixtureHost}=http://127.0.0.1:{Port}");

    [Fact]
    public void StartOpensTheCallaNoWindowWithItsHelpMenu()
    {
        var help = (ToolStripMenuItem)Open().MainMenuStrip!.Items[0];

        Assert.Equal("CallaNo", _form!.Text);
        Assert.Equal("Help", help.Text);
        Assert.Equal("About CallaNo", help.DropDownItems[0].Text);
    }

    [Fact]
    public void HelpAboutShowsTheAboutText()
    {
        var help = (ToolStripMenuItem)Open().MainMenuStrip!.Items[0];
        _ui.BeginInvoke(new Action(() => help.DropDownItems[0].PerformClick()));

        Form? box = null;
        Until(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form is not MainForm)) != null);
        object text = box!.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(box);
        OnUi(box.Close);
        Assert.Equal(Brand.AboutText, text);
    }

    [Fact]
    public void StartupFailureShowsAReadableMessage()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetTempFileName());
        Open();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);

        Until(() => Shows(Brand.StartupFailureText));
    }

    [Fact]
    public void OpensTheFixtureLedger()
    {
        Serve();
        Open();
        Until(() => Shows(HomeText));
    }

    [Fact]
    public void HostGuardLetsFixtureLinksThroughAndCancelsOtherHosts()
    {
        Serve();
        WebView2 web = View(Open());
        Until(() => Shows(HomeText));

        OnUi(() =>
        {
            LinkLabel link = All(web).OfType<LinkLabel>().Single();
            link.GetType().GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        });
        Until(() => Shows(AboutPageText));

        bool cancelled = false;
        OnUi(() =>
        {
            web.CoreWebView2.NavigationStarting += (_, e) => cancelled = e.Cancel;
            web.CoreWebView2.Navigate("https://elsewhere.example/ledger-fixture/");
        });
        Assert.True(cancelled);
        Assert.True(OnUi(() => Shows(AboutPageText)));
    }

    [Fact]
    public void UnreachableShowsTheCardAndRetryLoadsTheHomePage()
    {
        WebView2 web = View(Open());
        Until(() => Shows(Brand.UnreachableText));

        Serve();
        OnUi(() => All(web).OfType<Button>().Single(button => button.Text == "Retry").PerformClick());
        Until(() => Shows(HomeText));
    }

    [Fact]
    public void CaptureWritesBothPagesAndCaptureJsonThenCloses()
    {
        Serve();
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var start = new ProcessStartInfo("mono", Path.Combine(_here, "LedgerClient.exe")) { UseShellExecute = false };
        start.EnvironmentVariables["LEDGER_CLIENT_CAPTURE"] = dir;
        using (Process client = Process.Start(start))
        {
            Assert.True(client.WaitForExit(60000), "the program did not close by itself");
        }

        Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "ledger-fixture-home.png")),
            File.ReadAllBytes(Path.Combine(dir, "ledger-fixture-about.png")));
        Assert.Equal("{\"url\":\"https://fixture.example/ledger-fixture/\",\"title\":\"About the Fixture Ledger\",\"version\":\"0.1.0\"}",
            File.ReadAllText(Path.Combine(dir, "capture.json")));
    }

    public void Dispose()
    {
        OnUi(() => _form?.Close());
        _server?.Kill();
        _server?.WaitForExit();
    }

    private static Control StartUi()
    {
        Control ui = null!;
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            ApplicationConfiguration.Initialize();
            ui = new Control();
            _ = ui.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return ui;
    }

    private MainForm Open()
    {
        _form = OnUi(() => new MainForm());
        OnUi(_form.Show);
        return _form;
    }

    private void Serve()
    {
        string fixture = Path.Combine(_here, "../../../../../stubs/fixture");
        _server = Process.Start(new ProcessStartInfo("python3", $"-u -m http.server {Port} --bind 127.0.0.1 --directory {fixture}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        _server.StandardOutput.ReadLine();
    }

    private static T OnUi<T>(Func<T> work) => (T)_ui.Invoke(work);

    private static void OnUi(Action work) => _ui.Invoke(work);

    private void Until(Func<bool> condition)
    {
        for (int tries = 0; !OnUi(condition); tries++)
        {
            Assert.True(tries < 200, "timed out");
            Thread.Sleep(50);
        }
    }

    private static WebView2 View(Form form) => OnUi(() => All(form).OfType<WebView2>().Single());

    private static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));

    private bool Shows(string text) => All(_form!).Any(control => control.Visible && control.Text.Contains(text));
}
