/*
 * Lets only one desktop instance run at a time by holding a named system mutex. TryAcquire asks
 * for ownership of the mutex and records whether this process created it. A caller that gets
 * HasLock false can call ShowAlreadyRunningMessage to tell the user through a native dialog or
 * stderr. Dispose releases the mutex only when this instance holds it, then closes the handle.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;
internal sealed class SingleInstanceGuard : IDisposable
{
    /// <summary>
    /// Every process must use this exact name, because the operating system matches a named mutex
    /// across processes by its name alone.
    /// </summary>
    private const string MutexName = "TALRIVO.v4.Desktop.SingleInstance";
    private const uint MbIconWarning = 0x00000030;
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
            // When createdNew is false, another process already created the mutex, so ownership is
            // not granted here and HasLock stays false.
            var mutex = new Mutex(initiallyOwned: true, MutexName, out var createdNew);
            return new SingleInstanceGuard(mutex, createdNew);
        }
        catch
        {
            // A failure here must not prevent the shell from starting.
            return new SingleInstanceGuard(null, hasLock: true);
        }
    }

    public static void ShowAlreadyRunningMessage()
    {
        string title = Loc.Text("Shell_IB_Desk_is_already_running_title");
        string message = Loc.Text("Shell_IB_Desk_is_already_running_message");

        if (OperatingSystem.IsMacOS())
        {
            TryRun("osascript", [
                "-e",
                $"display alert \"{title}\" message \"{message}\" as warning"
            ]);
            return;
        }

        if (OperatingSystem.IsWindows())
        {
            // Blocks until the user dismisses the box; a zero owner handle shows it without a
            // parent window.
            _ = MessageBoxW(IntPtr.Zero, message, title, MbIconWarning);
            return;
        }

        Console.Error.WriteLine($"{title}: {message}");
    }

    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    public void Dispose()
    {
        if (_mutex is null)
        {
            return;
        }

        // ReleaseMutex throws when the calling thread does not own the mutex, which is the case
        // when another instance created it.
        if (HasLock)
        {
            _mutex.ReleaseMutex();
        }

        _mutex.Dispose();
    }

    /// <summary>
    /// Starts the process without waiting for it; only a failure to launch falls back to the
    /// localized console text.
    /// </summary>
    private static void TryRun(string fileName, string[] arguments)
    {
        try
        {
            _ = Process.Start(new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                ArgumentList = { arguments[0], arguments[1] }
            });
        }
        catch
        {
            Console.Error.WriteLine(Loc.Text("Shell_IB_Desk_is_already_running_console"));
        }
    }
}
