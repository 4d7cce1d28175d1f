/*
 * Hosts the frontend in a WebView2 control and links it to systemService through channels. Text
 * messages from the page are either "ready", which sets isLoadFrontend, or
 * "requestId&api/method&body", which is parsed into a DTOApiRequest and written to a request
 * channel. Two background loops read the response channels and post JSON back prefixed with "api&"
 * or "baileys&"; the baileys loop first waits for the ready signal. Navigation and resource
 * filters keep the view on baseUrl and its host. On exit the temporary browser profile is deleted
 * and systemService closed.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using PelviVia.app.shared.DTO.DTOBaileys;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.services;
using PelviVia.app.shared.VM.VMGeneric;
using Selrivo_Shared;

namespace Selrivo_Pc;

public partial class MainWindow : Window
{
    /// <summary>
    /// In development this is replaced by the dev server URL; the navigation and host checks both
    /// compare against this value.
    /// </summary>
    private string baseUrl = "https://app.local/index.html";
    /// <summary>
    /// User data folder for the browser; it is cleared at start and deleted on exit, so nothing
    /// persists between runs.
    /// </summary>
    private readonly string tempProfile = Path.Combine(Path.GetTempPath(), "SelrivoTemp");
    /// <summary>
    /// Set once, when the page posts "ready"; as a manual-reset event it then stays signalled,
    /// which releases the baileys loop for good and from then on blocks every navigation.
    /// </summary>
    private ManualResetEvent isLoadFrontend = new(false);
    
    private readonly bool useLocalBrowser;
    private readonly SystemService systemService;
    private readonly app.shared.services.GenericService genericService = new();
    private readonly DTOChannels channels = new();
    public MainWindow()
    {
        try
        {
            InitializeComponent();
            // LoadWebview is async void and not awaited: it returns at its first await, and the
            // WebView setup, event hookups and channel loops finish later on the UI thread.
            LoadWebview();
            // The file dialogs are handed over as delegates so systemService can ask the window
            // for a path.
            VMSystem system = new()
            {
                channels = channels,
                selectFile = SelectFile,
                saveFile = SaveFile,
            };
            systemService = new(system);
            app.shared.services.WebviewService webviewService = new(this, webView);

            Application.Current.Exit += OnAppExit;
            // Also async void and not awaited; the window opens without waiting for the update
            // check.
            VerificateUpdate();
        }
        catch (Exception e)
        {
            MessageBox.Show($"{e}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    private async Task StartChannelApi()
    {
        try
        {
            // Runs until the channel completes; any exception ends the loop silently. Unlike the
            // baileys loop, it does not wait for isLoadFrontend.
            await foreach (DTOApiResponse channel in channels.channelApiResponse.Reader.ReadAllAsync())
            {
                // Each response is serialized and posted on its own thread-pool task, so the read
                // loop never waits on the UI thread and responses can reach the page in a
                // different order than read.
                _ = Task.Run(() =>
                {
                    string messageJson = JsonSerializer.Serialize(channel);
                    // CoreWebView2 must be used on the UI thread, hence Dispatcher.Invoke.
                    Dispatcher.Invoke(() => webView.CoreWebView2.PostWebMessageAsString($"api&{messageJson}"));
                });
            }
        }
        catch { }
    }
    private async Task StartChannelBaileys()
    {
        try
        {
            await foreach (DTOResponse channel in channels.channelBaileysResponse.Reader.ReadAllAsync())
            {
                // Blocks this thread-pool thread until the page posts "ready", so baileys messages
                // produced earlier are held and then delivered in order.
                isLoadFrontend.WaitOne();
                string messageJson = JsonSerializer.Serialize(channel);
                Dispatcher.Invoke(() => webView.CoreWebView2.PostWebMessageAsString($"baileys&{messageJson}"));
            }
        }
        catch { }
    }

    private void OnAppExit(object sender, ExitEventArgs e)
    {
        try
        {
            if (webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.Stop();
            }
            // Disposing the control releases its browser so the profile folder can be deleted
            // below.
            webView.Dispose();
            
            // Clear memory
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // A 500 ms pause before the recursive delete gives browser processes time to release
            // the profile files; any failure is swallowed by the empty catch.
            Thread.Sleep(500);
            // remove profile
            if (Directory.Exists(tempProfile))
            {
                Directory.Delete(tempProfile, true);
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Runs even when the profile folder could not be deleted.
            systemService.Close();
        }
    }

    private async void LoadWebview()
    {
        try
        {
            #region WebView config

            #region Create directory for temporal profile
            if (!Directory.Exists(tempProfile))
            {
                Directory.CreateDirectory(tempProfile);
            }
            #endregion

            #region Chromium paths and arguments
            // A null folder makes CreateAsync use the installed WebView2 runtime; the x64 path is
            // used only when useLocalBrowser is true.
            string webViewBrowserPath = useLocalBrowser ? SystemService.webviewPathX64 : null!;
            CoreWebView2EnvironmentOptions options = new()
            {
                AdditionalBrowserArguments = string.Join(" ",
                    [
                        // Disnable user telemetry
                        // One switch for every feature: of repeated switches only the last counts.
                        "--disable-features=msExperimentalTelemetry,msEnhancedTelemetry,msWebView2EnableCDPEvents,NetworkPrediction,AudioServiceOutOfProcess,InterestFeedContentSuggestion",
                        
                        // Nuevos argumentos para minimizar telemetría y memoria
                        "--disable-logging",
                        "--disable-background-networking",
                        "--disable-background-timer-throttling",
                        "--disable-client-side-phishing-detection",
                        "--disable-component-update",
                        "--disable-default-apps",
                        "--disable-domain-reliability",
                        "--disable-print-preview",
                        "--disable-sync",
                        "--metrics-recording-only",
                        "--no-first-run",
                        "--safebrowsing-disable-auto-update",
                    ])
            };
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(webViewBrowserPath, tempProfile, options);
            await webView.EnsureCoreWebView2Async(environment);
            // Wipes profile data and cookies that an earlier run may have left if its folder could
            // not be deleted.
            await webView.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.AllProfile);
            webView.CoreWebView2.CookieManager.DeleteAllCookies();
            // The "*" filter over all contexts sends every request through
            // CoreWebView2_WebResourceRequested; without it the host check would never run.
            webView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            #endregion
            #endregion

            #region Events
            webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
            webView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
            webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            #endregion

            #region Other
            Title = $"Selrivo ({ApplicationService.version})";
            if (ApplicationService.isDevelopment)
            {
                // Development loads the dev server with DevTools open; overwriting baseUrl lets
                // the navigation and host checks accept it.
                baseUrl = "http://localhost:4500/";
                webView.CoreWebView2.OpenDevToolsWindow();
                webView.Source = new Uri(baseUrl);
            }
            else
            {
                // Maps the virtual host app.local to the frontend folder on disk, so baseUrl
                // serves those files.
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping("app.local", SystemService.frontendPath, CoreWebView2HostResourceAccessKind.Allow);
                webView.Source = new Uri(baseUrl);
            }
            // The loops start only here because they post through webView.CoreWebView2, which
            // exists only after EnsureCoreWebView2Async.
            _ = Task.Run(StartChannelApi);
            _ = Task.Run(StartChannelBaileys);
            #endregion
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }
    private async void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            string messageString = e.TryGetWebMessageAsString();
            if (messageString == "ready")
            {
                isLoadFrontend.Set();
                return;
            }
            (string RequestId, string ApiMethod, string Message) = genericService.SplitByTwoSeparators(messageString, '&');
            (string Api, string Method) = genericService.SplitByFirstSeparator(ApiMethod, '/');
            // Example: "<guid>&Users/List&{...}" splits into the id, "Users/List" and the body,
            // then into "users" and "list". Only the first two '&' split, so the body may contain
            // '&'. A malformed id makes Guid.Parse throw, which shows a message box.
            DTOApiRequest message = new()
            {
                RequestId = Guid.Parse(RequestId),
                Api = Api.ToLower(),
                Method = Method.ToLower(),
                Body = Message,
            };
            // The request is only queued for systemService here; nothing is sent back to the page
            // from this handler.
            await systemService.channels.channelApiRequest.Writer.WriteAsync(message);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    private void CoreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // Block navigation if it's not the main page
        if (isLoadFrontend.WaitOne(TimeSpan.Zero))
        {
            // After "ready" every navigation is cancelled, reloads included;
            // WaitOne(TimeSpan.Zero) tests the event without blocking.
            e.Cancel = true;
            return;
        }
        // Before ready, only the exact baseUrl is allowed, compared case-insensitively, so any
        // added path or query is refused.
        if (!string.Equals(e.Uri, baseUrl, StringComparison.OrdinalIgnoreCase))
        {
            e.Cancel = true;
        }
    }
    private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
    }
    /// <summary>
    /// Only the host is compared, not scheme, port or path: any path under app.local passes, while
    /// any other host gets an empty 403 response. Leaving e.Response unset lets allowed requests
    /// load normally.
    /// </summary>
    private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        // block all resources outside of any of baseUri if is local frontend
        Uri baseUri = new(baseUrl);
        Uri requestUri = new(e.Request.Uri);
        bool isValidUri = string.Equals(requestUri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase);
        if (!isValidUri)
        {
            e.Response = webView.CoreWebView2.Environment.CreateWebResourceResponse(Stream.Null, 403, "Blocked", "Content-Type: text/plain");
            return;
        }
    }
    /// <summary>
    /// Returns the chosen path with IsSuccess set. On cancel or an exception, Data stays empty and
    /// Message explains why. The filter uses the dialog's "description|pattern" format.
    /// </summary>
    private ResponseApiWithData<string> SelectFile(string filter = "Archivo excel (*.xlsx)|*.xlsx")
    {
        ResponseApiWithData<string> responseApi = new(string.Empty);
        try
        {
            // create file open dialog
            OpenFileDialog dialog = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = filter,
            };
            // open dialog
            bool? result = dialog.ShowDialog();
            if (result == false)
            {
                responseApi.Message = "No se seleccionó ningún archivo";
                return responseApi;
            }
            // get file name
            responseApi.Data = dialog.FileName;
            responseApi.IsSuccess = true;
            responseApi.Message = "Archivo seleccionado correctamente";
        }
        catch (Exception ex)
        {
            responseApi.Message = ex.Message;
            responseApi.Exception = ex.ToString();
        }
        return responseApi;
    }
    /// <summary>
    /// Only picks a path and writes no file; fileName fills in the name box.
    /// </summary>
    private ResponseApiWithData<string> SaveFile(string fileName, string filter = "Excel file (*.xlsx)|*.xlsx")
    {
        ResponseApiWithData<string> responseApi = new(string.Empty);
        try
        {
            // create file save dialog
            SaveFileDialog dialog = new()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = filter,
                FileName = fileName
            };
            // open dialog
            bool? result = dialog.ShowDialog();
            if (result == false)
            {
                responseApi.Message = "No se seleccionó ninguna ubicación para guardar el archivo";
                return responseApi;
            }
            // get file name
            responseApi.Data = dialog.FileName;
            responseApi.IsSuccess = true;
            responseApi.Message = "Ubicación de guardado seleccionada correctamente";
        }
        catch (Exception ex)
        {
            responseApi.Message = ex.Message;
            responseApi.Exception = ex.ToString();
        }
        return responseApi;
    }
    /// <summary>
    /// Any failure is swallowed, whether a network error, the five-minute timeout, bad JSON or the
    /// updater failing to start, and the app keeps running.
    /// </summary>
    private async void VerificateUpdate()
    {
        try
        {
            using HttpClient httpClient = new();
            // Maximum download time of 5 minutes
            httpClient.Timeout = TimeSpan.FromMinutes(5);
            string jsonResponse = await httpClient.GetStringAsync(ApplicationService.manifestUrl);
            if (string.IsNullOrEmpty(jsonResponse))
            {
                // fallo al obtener la información del manifiesto
                return;
            }
            ApplicationService.DTOManifest? manifest = JsonSerializer.Deserialize<ApplicationService.DTOManifest>(jsonResponse);
            if (manifest == null)
            {
                // fallo al deserealizar el manifiesto
                return;
            }
            if (!ApplicationService.IsNewerVersion(ApplicationService.version, manifest.version))
            {
                // no hay actualizaciones disponibles
                return;
            }

            // preguntar al usuario
            MessageBoxResult boxResult = MessageBox.Show($"Hay una nueva versión disponible ({manifest.version}). ¿Desea descargarla?", "Actualización disponible", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (boxResult != MessageBoxResult.Yes)
            {
                return;
            }

            // Crear el ProcessStartInfo correctamente
            ProcessStartInfo startInfo = new()
            {
                FileName = ApplicationService.updaterPath,
                Arguments = $"\"{ApplicationService.applicationPath}\"",
                WorkingDirectory = ApplicationService.applicationPath,
                UseShellExecute = true,
                CreateNoWindow = false,
                WindowStyle = ProcessWindowStyle.Normal
            };

            // The quotes in Arguments keep an application path with spaces as one argument. The
            // shutdown that follows runs OnAppExit and App.OnExit.
            Process.Start(startInfo);
            Application.Current.Shutdown();
        }
        catch (Exception)
        {
            // no se pudo verificar una actualización
        }
    }
}
