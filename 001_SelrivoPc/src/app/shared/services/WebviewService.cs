/*
 * Posts a baileys response to the page as "baileys&" plus its JSON, run on the window's UI thread;
 * unlike StartChannelBaileys it does not wait for the page's ready signal.
 */
using System.Text.Json;
using Microsoft.Web.WebView2.Wpf;
using PelviVia.app.shared.DTO.DTOWebview;

namespace Selrivo_Pc.app.shared.services;
public class WebviewService
{
    private readonly WebView2 webView;
    private readonly MainWindow mainWindow;
    public WebviewService(MainWindow mainWindow, WebView2 webView)
    {
        this.webView = webView;
        this.mainWindow = mainWindow;
    }
    public void SendMessageToWebView(DTOBaileysResponse message)
    {
        string messageJson = JsonSerializer.Serialize(message);
        mainWindow.Dispatcher.Invoke(() => webView.CoreWebView2.PostWebMessageAsString($"baileys&{messageJson}"));
    }
}
