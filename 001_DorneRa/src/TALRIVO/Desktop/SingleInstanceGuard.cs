/*
 * Limits the desktop app to one running process by holding a named system mutex. TryAcquire
 * creates or opens that mutex and asks for initial ownership. HasLock then tells the caller
 * whether this process got ownership first. A caller without the lock can call
 * ShowAlreadyRunningMessage, which tells the user through the platform's own alert, and Dispose
 * gives ownership back.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace TALRIVO.Desktop;

internal sealed class SingleInstanceGuard : IDisposable
{
    private const string MutexName = "TALRIVO.v4.Desktop.SingleInstance";
    private readonly Mutex? _mutex;

    private SingleInstanceGuard(Mutex? mutex, bool hasLock)
    {
        _mutex = mutex;
        HasLock = hasLock;
    }

    public bool HasLock { get; }

    public static SingleInstanceGuard TryAcquire()
    {
        try
        {
            // createdNew is true only when this call created the mutex; an existing one is opened
            // without granting ownership, so HasLock is false.
            var mutex = new Mutex(true, MutexName, out var createdNew);
            return new SingleInstanceGuard(mutex, createdNew);
        }
        catch
        {
            // Si la plateforme empêche le verrou nommé, on ne bloque pas le démarrage.
            return new SingleInstanceGuard(null, true);
        }
    }

    /// <summary>
    /// Picks the alert by platform: an osascript alert on macOS, a native message box on Windows,
    /// and a line on standard error everywhere else.
    /// </summary>
    public static void ShowAlreadyRunningMessage()
    {
        if (OperatingSystem.IsMacOS())
        {
            TryRun(
                "osascript",
                new[]
                {
                    "-e",
                    "display alert \"TALRIVO v4 est déjà lancé\" message \"Une instance TALRIVO v4 est déjà en cours d'exécution. Fermez la fenêtre existante avant d'en lancer une nouvelle.\" as warning",
                });
            return;
        }

        if (OperatingSystem.IsWindows())
        {
            MessageBoxW(
                IntPtr.Zero,
                "Une instance TALRIVO v4 est déjà en cours d'exécution. Fermez la fenêtre existante avant d'en lancer une nouvelle.",
                "TALRIVO v4 est déjà lancé",
                0x00000030);
            return;
        }

        Console.Error.WriteLine("TALRIVO v4 est déjà lancé: Une instance TALRIVO v4 est déjà en cours d'exécution. Fermez la fenêtre existante avant d'en lancer une nouvelle.");
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    public void Dispose()
    {
        if (_mutex is null)
        {
            return;
        }

        // Releases only when ownership was gained, since ReleaseMutex throws for a mutex the
        // calling thread does not own.
        if (HasLock)
        {
            _mutex.ReleaseMutex();
        }

        _mutex.Dispose();
    }

    private static void TryRun(string fileName, string[] arguments)
    {
        try
        {
            // Launches the tool directly with no shell and no console window, passing the first
            // two arguments. If the launch fails, a short line is written to standard error
            // instead.
            Process.Start(new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                ArgumentList = { arguments[0], arguments[1] },
            });
        }
        catch
        {
            Console.Error.WriteLine("TALRIVO v4 est déjà lancé.");
        }
    }
}
