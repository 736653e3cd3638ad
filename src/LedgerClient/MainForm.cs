using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace LedgerClient;

public sealed class MainForm : Form
{
    private readonly WebView2 _web = new() { Dock = DockStyle.Fill };
    private bool _coreReady;
    private bool _captured;

    public MainForm()
    {
        Text = Brand.ProductName;
        ClientSize = new Size(1024, 720);
        MinimumSize = new Size(720, 520);
        BackColor = ColorTranslator.FromHtml(Brand.Bg);

        // The shipped logo is the window icon (taskbar / alt-tab).
        try
        {
            string iconPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "assets", "ledger.ico");
            if (System.IO.File.Exists(iconPath))
            {
                this.Icon = new System.Drawing.Icon(iconPath);
            }
        }
        catch { /* ignore */ }

        var menu = new MenuStrip();
        var help = new ToolStripMenuItem("Help");
        var about = new ToolStripMenuItem("About CallaNo");
        about.Click += (_, _) => MessageBox.Show(Brand.AboutText, "About " + Brand.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        help.DropDownItems.Add(about);
        menu.Items.Add(help);
        MainMenuStrip = menu;

        Controls.Add(_web);
        Controls.Add(menu);

        Load += OnLoad;
    }

    private async void OnLoad(object? sender, EventArgs e)
    {
        try
        {
            await OnLoadCore();
        }
        catch
        {
            // Last-resort: ensure the user sees a readable message, never a blank window.
            ShowStartupFailure();
        }
    }

    private void ShowStartupFailure()
    {
        try
        {
            _web.Visible = false;
            Controls.Add(new Label
            {
                Text = Brand.StartupFailureText,
                Dock = DockStyle.Fill,
                ForeColor = ColorTranslator.FromHtml(Brand.Text),
                BackColor = ColorTranslator.FromHtml(Brand.Bg),
                TextAlign = ContentAlignment.MiddleCenter,
                Padding = new Padding(24),
            });
        }
        catch { /* ignore */ }
    }

    private async Task OnLoadCore()
    {
        string data = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CallaNo", "WebView2");
        Directory.CreateDirectory(data);

        var env = await CoreWebView2Environment.CreateAsync(null, data);
        await _web.EnsureCoreWebView2Async(env);
        _coreReady = true;

        _web.CoreWebView2.NavigationStarting += OnNavigationStarting;
        _web.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
        _web.CoreWebView2.WebMessageReceived += OnWebMessage;

        _web.CoreWebView2.Navigate(Brand.FixtureUrl);
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri) || uri.Host != Brand.FixtureHost)
        {
            e.Cancel = true;
        }
    }

    private async void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        if (!e.IsSuccess)
        {
            ShowUnreachable();
            return;
        }

        string? captureDir = Environment.GetEnvironmentVariable("LEDGER_CLIENT_CAPTURE");
        if (!string.IsNullOrEmpty(captureDir) && !_captured)
        {
            _captured = true;
            await CaptureAsync(captureDir);
        }
    }

    private void ShowUnreachable()
    {
        if (!_coreReady)
        {
            ShowStartupFailure();
            return;
        }
        // NavigateToString links to no external resource and cannot reach the network.
        string html =
            "<!doctype html><html><head><meta charset=\"utf-8\"><style>" +
            "body{background:#0d1b2a;color:#fefefe;font-family:'Segoe UI',Arial,sans-serif;display:flex;align-items:center;justify-content:center;height:100vh;margin:0}" +
            ".card{max-width:520px;padding:28px;background:#122539;border:1px solid #1e3a52;border-radius:16px}" +
            "h1{font-size:20px}button{padding:10px 18px;border-radius:12px;border:0;background:#00d4ff;color:#04121f;font-weight:600;cursor:pointer}" +
            "</style></head><body><div class=\"card\">" +
            "<h1>Fixture Ledger unreachable</h1>" +
            "<p>" + Brand.UnreachableText +
            "</p><button onclick=\"window.chrome.webview.postMessage('retry')\">Retry</button>" +
            "</div></body></html>";
        _web.NavigateToString(html);
    }

    private void OnWebMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        if (e.TryGetWebMessageAsString() == "retry")
        {
            _web.CoreWebView2.Navigate(Brand.FixtureUrl);
        }
    }

    private async Task CaptureAsync(string captureDir)
    {
        try
        {
            Directory.CreateDirectory(captureDir);
            await Task.Delay(2500);
            await CaptureFrameAsync(Path.Combine(captureDir, "ledger-fixture-home.png"));

            _web.CoreWebView2.Navigate("https://fixture.example/ledger-fixture/about");
            await Task.Delay(2500);
            await CaptureFrameAsync(Path.Combine(captureDir, "ledger-fixture-about.png"));

            string title = _web.CoreWebView2.DocumentTitle ?? "";
            var result = new System.Collections.Generic.Dictionary<string, string>
            {
                ["url"] = Brand.FixtureUrl,
                ["title"] = title,
                ["version"] = Brand.Version,
            };
            File.WriteAllText(Path.Combine(captureDir, "capture.json"),
                System.Text.Json.JsonSerializer.Serialize(result));
        }
        catch
        {
            /* capture is best-effort only */
        }
        finally
        {
            Close();
        }
    }

    private async Task CaptureFrameAsync(string path)
    {
        using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
        await _web.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
    }
}
