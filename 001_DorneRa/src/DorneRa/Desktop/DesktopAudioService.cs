/*
 * Turns an AudioCue into a run of a native command and waits for it to exit. On macOS it uses say
 * and afplay, and on Windows it runs PowerShell scripts using System.Speech and SoundPlayer.
 * Elsewhere it probes with which for spd-say or espeak-ng for speech and paplay or aplay for
 * sound. Processes get argument lists with no shell, and cancelling the token kills the whole
 * process tree. Speech runs one cue at a time behind a semaphore, while sound playback is not
 * gated. DesktopAudioPath stores picked files relative to the app base directory, and
 * ResolveSoundPath combines them back against that same base.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

internal static class DesktopAudioPath
{
    /// <summary>
    /// Paths inside the base become relative with forward slashes; with base /app,
    /// /app/sounds/a.wav becomes sounds/a.wav. Paths outside it stay absolute, so /home/x.wav gives
    /// ../home/x.wav and is returned as /home/x.wav. Blank input gives null.
    /// </summary>
    public static string? ToPersistedPath(string? selectedPath, string baseDirectory)
    {
        if (string.IsNullOrWhiteSpace(selectedPath))
            return null;

        var normalizedBase = Path.GetFullPath(baseDirectory);
        var normalizedSelected = Path.GetFullPath(selectedPath);
        var relativePath = Path.GetRelativePath(normalizedBase, normalizedSelected);
        // The ".." checks catch targets above the base. IsPathRooted catches cases where
        // GetRelativePath cannot build a relative path and returns the target itself, such as
        // another Windows drive.
        if (relativePath == ".." ||
            relativePath.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal) ||
            Path.IsPathRooted(relativePath))
        {
            return normalizedSelected;
        }

        return relativePath
            .Replace(Path.DirectorySeparatorChar, '/')
            .Replace(Path.AltDirectorySeparatorChar, '/');
    }
}

/// <summary>
/// StopAsync, LastError and SetEnabled have default bodies that do nothing or return null, so
/// implementations only need to list voices and play cues.
/// </summary>
public interface IDesktopAudioService
{
    ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default);

    ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default);

    ValueTask StopAsync()
        => ValueTask.CompletedTask;

    Exception? LastError
        => null;

    void SetEnabled(bool enabled)
    {
    }
}

public sealed class NoOpDesktopAudioService : IDesktopAudioService
{
    public ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default)
        => ValueTask.FromResult<IReadOnlyList<SpeechVoice>>(Array.Empty<SpeechVoice>());

    public ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default) => ValueTask.CompletedTask;
}

/// <summary>
/// Lightweight cross-platform audio adapter. It delegates to native OS facilities instead of
/// introducing heavy audio package dependencies or a process-long SpeechSynthesizer.
/// </summary>
public sealed class DesktopAudioService : IDesktopAudioService
{
    /// <summary>
    /// Holds one slot, so a second speech cue waits until the first command exits. WaitAsync runs
    /// before the try, so a wait cancelled by the token never reaches Release.
    /// </summary>
    private readonly SemaphoreSlim _speechGate = new(1, 1);

    public async ValueTask<IReadOnlyList<SpeechVoice>> ListVoicesAsync(CancellationToken cancellationToken = default)
    {
        if (OperatingSystem.IsMacOS())
        {
            var output = await RunCaptureAsync("/usr/bin/say", ["-v", "?"], cancellationToken).ConfigureAwait(false);
            // OrderByDescending on a bool puts French voices first, then names sort
            // case-insensitively. Duplicate ids keep their first line.
            return output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(ParseMacVoice)
                .Where(voice => voice is not null)
                .Cast<SpeechVoice>()
                .DistinctBy(voice => voice.Id, StringComparer.Ordinal)
                .OrderByDescending(voice => voice.Culture.StartsWith("fr", StringComparison.OrdinalIgnoreCase))
                .ThenBy(voice => voice.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        if (OperatingSystem.IsWindows())
        {
            // Prints one "Name|Culture" line per installed voice for ParseDelimitedVoice. If
            // PowerShell fails, RunCaptureAsync returns empty text and the list is empty.
            const string script = """
Add-Type -AssemblyName System.Speech;
$s = New-Object System.Speech.Synthesis.SpeechSynthesizer;
$s.GetInstalledVoices() | ForEach-Object {
    $i = $_.VoiceInfo;
    "$($i.Name)|$($i.Culture.Name)"
}
""";
            var output = await RunCaptureAsync("powershell", ["-NoProfile", "-Command", script], cancellationToken)
                .ConfigureAwait(false);
            return output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(ParseDelimitedVoice)
                .Where(voice => voice is not null)
                .Cast<SpeechVoice>()
                .OrderByDescending(voice => voice.Culture.StartsWith("fr", StringComparison.OrdinalIgnoreCase))
                .ThenBy(voice => voice.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        // These tools are not queried for voices, so a fixed pair is returned. Note that
        // ResolveLinuxVoice turns both "fr" and "default" into "fr".
        var spdDetected = await CommandExistsAsync("spd-say", cancellationToken).ConfigureAwait(false);
        if (spdDetected)
        {
            return
            [
                new SpeechVoice { Id = "fr", Name = "Speech Dispatcher French", Culture = "fr-FR", IsDefault = true },
                new SpeechVoice { Id = "default", Name = "Speech Dispatcher Default", Culture = string.Empty }
            ];
        }

        var espeakDetected = await CommandExistsAsync("espeak-ng", cancellationToken).ConfigureAwait(false);
        if (espeakDetected)
        {
            return
            [
                new SpeechVoice { Id = "fr", Name = "eSpeak NG French", Culture = "fr-FR", IsDefault = true },
                new SpeechVoice { Id = "default", Name = "eSpeak NG Default", Culture = string.Empty }
            ];
        }

        return Array.Empty<SpeechVoice>();
    }

    /// <summary>
    /// Speech text wins over a sound path, so a cue with both only speaks, and a cue with neither
    /// does nothing.
    /// </summary>
    public async ValueTask PlayAsync(AudioCue cue, CancellationToken cancellationToken = default)
    {
        if (!string.IsNullOrWhiteSpace(cue.SpeechText))
        {
            await SpeakAsync(cue, cancellationToken).ConfigureAwait(false);
            return;
        }

        if (!string.IsNullOrWhiteSpace(cue.SoundPath))
            await PlaySoundAsync(cue, cancellationToken).ConfigureAwait(false);
    }

    private async Task SpeakAsync(AudioCue cue, CancellationToken cancellationToken)
    {
        await _speechGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var text = cue.SpeechText;
            if (string.IsNullOrWhiteSpace(text))
                return;

            if (OperatingSystem.IsMacOS())
            {
                // Each value is one argv entry, so spoken text needs no quoting.
                var args = new List<string>();
                if (!string.IsNullOrWhiteSpace(cue.VoiceId))
                {
                    args.Add("-v");
                    args.Add(cue.VoiceId);
                }
                args.Add(text);
                await RunAsync("/usr/bin/say", args, cancellationToken).ConfigureAwait(false);
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                // SelectVoice is emitted only when a voice id is given; otherwise $voice is set to
                // '' but unused, and the synthesizer's default voice speaks.
                var selectVoice = string.IsNullOrWhiteSpace(cue.VoiceId) ? string.Empty : "$s.SelectVoice($voice);";
                // Voice and text enter the script only as single-quoted literals. Volume is
                // clamped to 0–100 and formatted with the invariant culture, so a value of 150 is
                // written as 100.
                var script = $"""
Add-Type -AssemblyName System.Speech;
$s = New-Object System.Speech.Synthesis.SpeechSynthesizer;
$voice = {ToPowerShellLiteral(cue.VoiceId)};
$text = {ToPowerShellLiteral(text)};
$s.Volume = {Math.Clamp(cue.Volume, 0, 100).ToString(System.Globalization.CultureInfo.InvariantCulture)};
{selectVoice}
$s.Speak($text);
""";
                await RunAsync("powershell", ["-NoProfile", "-Command", script], cancellationToken).ConfigureAwait(false);
                return;
            }

            // spd-say is tried before espeak-ng. If neither exists, the cue ends with no sound and
            // no error.
            var spdDetected = await CommandExistsAsync("spd-say", cancellationToken).ConfigureAwait(false);
            if (spdDetected)
            {
                var voice = ResolveLinuxVoice(cue.VoiceId);
                await RunAsync("spd-say", ["-l", voice, text], cancellationToken).ConfigureAwait(false);
                return;
            }

            var espeakDetected = await CommandExistsAsync("espeak-ng", cancellationToken).ConfigureAwait(false);
            if (espeakDetected)
            {
                var voice = ResolveLinuxVoice(cue.VoiceId);
                await RunAsync("espeak-ng", ["-v", voice, text], cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            _speechGate.Release();
        }
    }

    private static async Task PlaySoundAsync(AudioCue cue, CancellationToken cancellationToken)
    {
        // A relative path from ToPersistedPath is combined with the app base directory. A blank or
        // missing file throws before any command starts.
        var path = ResolveSoundPath(cue.SoundPath);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            throw new FileNotFoundException("The selected audio file is unavailable.", path);

        if (OperatingSystem.IsMacOS())
        {
            // afplay takes a 0–1 factor, so volume 50 becomes "0.5" and 100 becomes "1".
            var volume = (Math.Clamp(cue.Volume, 0, 100) / 100d).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            await RunAsync("/usr/bin/afplay", ["-v", volume, path], cancellationToken).ConfigureAwait(false);
            return;
        }

        if (OperatingSystem.IsWindows())
        {
            // PlaySync blocks, so the PowerShell process lives as long as the sound. The await
            // therefore ends with playback, and cancelling kills it mid-sound.
            var script = "$player = New-Object System.Media.SoundPlayer " + ToPowerShellLiteral(path) + ";\r\n"
                + "$player.PlaySync();";
            await RunAsync("powershell", ["-NoProfile", "-Command", script], cancellationToken).ConfigureAwait(false);
            return;
        }

        var paplayDetected = await CommandExistsAsync("paplay", cancellationToken).ConfigureAwait(false);
        if (paplayDetected)
        {
            // For example, 100 gives 65500 and 50 gives 32750.
            var pulseVolume = Math.Clamp(cue.Volume, 0, 100) * 655; // 0..65535
            await RunAsync("paplay", ["--volume", pulseVolume.ToString(System.Globalization.CultureInfo.InvariantCulture), path], cancellationToken).ConfigureAwait(false);
            return;
        }

        // aplay gets no volume argument. With neither player present, nothing plays and no error
        // is raised.
        var aplayDetected = await CommandExistsAsync("aplay", cancellationToken).ConfigureAwait(false);
        if (aplayDetected)
            await RunAsync("aplay", [path], cancellationToken).ConfigureAwait(false);
    }

    internal static SpeechVoice? ParseMacVoice(string line)
    {
        // Reads a `say -v ?` line: the shortest name followed by whitespace, a locale such as
        // fr_FR, whitespace, then '#'. "Voice (Enhanced)   fr_FR    # text" gives Id "Voice
        // (Enhanced)", Name "Voice" and Culture "fr-FR". A line not matching this shape is
        // dropped.
        var match = Regex.Match(line, @"^(?<name>.+?)\s+(?<locale>[a-z]{2,3}_[A-Za-z0-9]{2,4})\s+#");
        if (!match.Success)
            return null;
        var name = match.Groups["name"].Value.Trim();
        var separator = name.IndexOf(" (", StringComparison.Ordinal);
        var culture = match.Groups["locale"].Value.Replace('_', '-');
        return new SpeechVoice
        {
            Id = name,
            Name = separator > 0 && name.EndsWith(')') ? name[..separator] : name,
            Culture = culture,
            IsDefault = culture.StartsWith("fr", StringComparison.OrdinalIgnoreCase)
        };
    }

    private static SpeechVoice? ParseDelimitedVoice(string line)
    {
        // A count of 2 keeps any later '|' inside the culture part. "Voice A|fr-FR" gives Id and
        // Name "Voice A", Culture "fr-FR" and IsDefault true; a line without '|' gets an empty
        // culture.
        var parts = line.Split('|', 2, StringSplitOptions.None);
        if (parts.Length == 0 || string.IsNullOrWhiteSpace(parts[0]))
            return null;

        return new SpeechVoice
        {
            Id = parts[0],
            Name = parts[0],
            Culture = parts.Length > 1 ? parts[1] : string.Empty,
            IsDefault = parts.Length > 1 && parts[1].StartsWith("fr", StringComparison.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// where or which exit with 0 when the command is found. If the finder itself cannot start, the
    /// -1 from RunForExitCodeAsync reads as absent.
    /// </summary>
    private static async Task<bool> CommandExistsAsync(string command, CancellationToken cancellationToken)
    {
        var finder = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "where" : "which";
        var exitCode = await RunForExitCodeAsync(finder, [command], cancellationToken).ConfigureAwait(false);
        return exitCode == 0;
    }

    /// <summary>
    /// For example, "en" stays "en", while "", "default" and "DEFAULT" all become "fr".
    /// </summary>
    private static string ResolveLinuxVoice(string voiceId)
        => !string.IsNullOrWhiteSpace(voiceId) && !voiceId.Equals("default", StringComparison.OrdinalIgnoreCase)
            ? voiceId
            : "fr";

    private static string? ResolveSoundPath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;
        return Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);
    }

    /// <summary>
    /// Doubling quotes keeps the value literal in PowerShell, so it's becomes 'it''s' and null
    /// becomes ''.
    /// </summary>
    private static string ToPowerShellLiteral(string? value)
        => "'" + (value ?? string.Empty).Replace("'", "''", StringComparison.Ordinal) + "'";

    /// <summary>
    /// Any non-zero exit fails the cue, including the -1 returned when the executable could not
    /// start.
    /// </summary>
    private static async Task RunAsync(string fileName, IEnumerable<string> args, CancellationToken cancellationToken)
    {
        var exitCode = await RunForExitCodeAsync(fileName, args, cancellationToken).ConfigureAwait(false);
        if (exitCode != 0)
            throw new InvalidOperationException($"Audio command failed: {Path.GetFileName(fileName)} exited with {exitCode}.");
    }

    /// <summary>
    /// Start failures become -1, but an OperationCanceledException passes the filter so callers see
    /// the cancellation.
    /// </summary>
    private static async Task<int> RunForExitCodeAsync(string fileName, IEnumerable<string> args, CancellationToken cancellationToken)
    {
        try
        {
            using var process = CreateProcess(fileName, args, redirectOutput: false);
            process.Start();
            // The token only ends the wait, so the registration kills the process tree as well. It
            // is registered after Start so Kill has a process to act on.
            using var cancellation = cancellationToken.Register(() => KillProcess(process));
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            return process.ExitCode;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return -1;
        }
    }

    private static async Task<string> RunCaptureAsync(string fileName, IEnumerable<string> args, CancellationToken cancellationToken)
    {
        try
        {
            using var process = CreateProcess(fileName, args, redirectOutput: true);
            process.Start();
            using var cancellation = cancellationToken.Register(() => KillProcess(process));
            // Output is read to the end before waiting for exit, so a full pipe cannot stall the
            // child. Any failure yields empty text, which parses to no voices.
            var output = await process.StandardOutput.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
            return output;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Errors from a process that has already exited, or that cannot be killed, are ignored because
    /// this runs inside a token callback.
    /// </summary>
    private static void KillProcess(Process process)
    {
        try
        {
            if (!process.HasExited)
                process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException)
        {
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }

    /// <summary>
    /// ArgumentList passes each argument as-is without quoting. Stdout is redirected only when it
    /// will be read, and stderr is never redirected.
    /// </summary>
    private static Process CreateProcess(string fileName, IEnumerable<string> args, bool redirectOutput)
    {
        var startInfo = new ProcessStartInfo(fileName)
        {
            UseShellExecute = false,
            RedirectStandardOutput = redirectOutput,
            RedirectStandardError = false,
            CreateNoWindow = true
        };
        foreach (var arg in args)
            startInfo.ArgumentList.Add(arg);
        return new Process { StartInfo = startInfo };
    }
}
