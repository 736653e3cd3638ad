// Stand-in for the WebView2 control (see CoreWebView2.cs): on a white ground it shows a page's text as labels,
// each <a href> as a link that goes through Navigate, and each postMessage button as a button; no CSS, no script.
using System;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : FlowLayoutPanel
{
    // A link, a postMessage button, or a tag that starts a new line.
    private static readonly Regex _parts = new(
        "<a\\s[^>]*href=\"(?<href>[^\"]*)\"[^>]*>(?<text>.*?)</a>" +
        "|<button[^>]*postMessage\\('(?<message>[^']*)'\\)[^>]*>(?<text>.*?)</button>" +
        "|</?(?:p|div|h\\d|tr|li|br)\\b[^>]*>",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);

    public WebView2()
    {
        FlowDirection = FlowDirection.TopDown;
        WrapContents = false;
        AutoScroll = true;
        BackColor = Color.White;
        ForeColor = Color.Black;
        Padding = new Padding(16);
    }

    public CoreWebView2 CoreWebView2 { get; private set; }

    public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
    {
        CoreWebView2 ??= new CoreWebView2(this);
        return Task.CompletedTask;
    }

    public void NavigateToString(string htmlContent) => Show(htmlContent, new Uri("about:blank"));

    internal void Show(string html, Uri address)
    {
        Controls.Clear();
        string body = Regex.Replace(html, "<(head|style|script)\\b.*?</\\1>", "", RegexOptions.Singleline);
        int at = 0;
        foreach (Match part in _parts.Matches(body))
        {
            AddText(body.Substring(at, part.Index - at));
            at = part.Index + part.Length;
            string text = Plain(part.Groups["text"].Value);
            if (part.Groups["href"].Success)
            {
                var target = new Uri(address, WebUtility.HtmlDecode(part.Groups["href"].Value));
                var link = new LinkLabel { Text = text, AutoSize = true };
                link.LinkClicked += (_, _) => CoreWebView2.Navigate(target.AbsoluteUri);
                Controls.Add(link);
            }
            else if (part.Groups["message"].Success)
            {
                string message = part.Groups["message"].Value;
                var button = new Button { Text = text, AutoSize = true, BackColor = SystemColors.Control };
                button.Click += (_, _) => CoreWebView2.PostMessage(message);
                Controls.Add(button);
            }
        }
        AddText(body.Substring(at));
    }

    private void AddText(string html)
    {
        string text = Plain(html);
        if (text.Length > 0)
        {
            Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(ClientSize.Width - 40, 0) });
        }
    }

    private static string Plain(string html) =>
        WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), "\\s+", " ")).Trim();
}
