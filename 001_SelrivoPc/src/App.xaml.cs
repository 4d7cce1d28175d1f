/*
 * Keeps one running instance. Startup takes a named system mutex. When another process already
 * holds it, the new instance restores and focuses the existing window and shuts down before the
 * base startup runs. The first instance keeps the mutex in a static field and releases it on exit.
 */
using System.Windows;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selrivo_Pc;

/// <summary>
/// Lógica de interacción para App.xaml
/// </summary>
public partial class App : Application
{
    private static Mutex _mutex;
    private const string MutexName = "TuAplicacionUnicaGUID-12345";
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    protected override void OnStartup(StartupEventArgs e)
    {
        bool createdNew;
        // Passing true asks for ownership, which is granted only when this call creates the mutex;
        // createdNew is false when another instance created it.
        _mutex = new Mutex(true, MutexName, out createdNew);

        if (!createdNew)
        {
            // Nulled after disposal so OnExit, which still runs for this shutdown, skips
            // ReleaseMutex on a mutex this process never owned.
            _mutex.Dispose();
            _mutex = null;
            ActivateExistingWindow();
            Current.Shutdown();
            return;
        }

        base.OnStartup(e);
    }

    private void ActivateExistingWindow()
    {
        var currentProcess = Process.GetCurrentProcess();
        var runningProcess = Process.GetProcessesByName(currentProcess.ProcessName);

        foreach (var process in runningProcess)
        {
            if (process.Id != currentProcess.Id && process.MainWindowHandle != IntPtr.Zero)
            {
                ShowWindow(process.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(process.MainWindowHandle);
                break;
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _mutex?.ReleaseMutex();
        _mutex?.Dispose();
        base.OnExit(e);
    }
}
