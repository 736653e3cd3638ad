// Stand-in for the WebView2 browser control, whose Edge runtime runs on Windows alone: it fetches a page
// over HTTP and shows it plainly (WebView2.cs). WEBVIEW2_HOST_MAP=host=http://127.0.0.1:PORT points a host here.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core;

public sealed class CoreWebView2Environment
{
    public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder) =>
        Task.FromResult(new CoreWebView2Environment());
}

public enum CoreWebView2CapturePreviewImageFormat { Png }

public sealed class CoreWebView2
{
    private static readonly HttpClient _http = new();
    private readonly WinForms.WebView2 _view;

    internal CoreWebView2(WinForms.WebView2 view) => _view = view;

    public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
    public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

    public string DocumentTitle { get; private set; }

    public async void Navigate(string uri)
    {
        var starting = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
        NavigationStarting?.Invoke(this, starting);
        if (starting.Cancel)
        {
            return;
        }
        string html = null;
        try
        {
            using var response = await _http.GetAsync(MapHost(new Uri(uri)));
            if (response.IsSuccessStatusCode)
            {
                html = await response.Content.ReadAsStringAsync();
            }
        }
        catch { /* no answer */ }
        if (html != null)
        {
            DocumentTitle = WebUtility.HtmlDecode(Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value);
            _view.Show(html, new Uri(uri));
        }
        NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = html != null });
    }

    public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
    {
        Rectangle area = _view.RectangleToScreen(_view.ClientRectangle);
        using var bitmap = new Bitmap(area.Width, area.Height);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
        }
        bitmap.Save(imageStream, ImageFormat.Png);
        return Task.CompletedTask;
    }

    internal void PostMessage(string message) =>
        WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs { Message = message });

    private static Uri MapHost(Uri uri)
    {
        string[] map = (Environment.GetEnvironmentVariable("WEBVIEW2_HOST_MAP") ?? "").Split('=');
        return map.Length == 2 && map[0] == uri.Host ? new Uri(new Uri(map[1]), uri.PathAndQuery) : uri;
    }
}

public sealed class CoreWebView2NavigationStartingEventArgs : EventArgs
{
    public string Uri { get; internal set; }
    public bool Cancel { get; set; }
}

public sealed class CoreWebView2NavigationCompletedEventArgs : EventArgs
{
    public bool IsSuccess { get; internal set; }
}

public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
{
    internal string Message { get; set; }

    public string TryGetWebMessageAsString() => Message;
}
