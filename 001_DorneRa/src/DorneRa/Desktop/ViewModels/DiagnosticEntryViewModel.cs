/*
 * Wraps one broker diagnostic for display. Header is computed once in the constructor and again in
 * SetTimeZone, which also raises Time so both timestamps follow the new zone. FormatHeader builds
 * a line from time, severity, source (defaulting to "broker"), an optional instrument label and
 * the request id. The label comes from the message text before its first colon.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

/// <summary>A single broker diagnostic as it is displayed to the operator.</summary>
public sealed partial class DiagnosticEntryViewModel : ObservableObject
{
    /// <summary>
    /// Not readonly, because SetTimeZone replaces it.
    /// </summary>
    private TimeZoneInfo _timeZone;

    /// <summary>
    /// The toolkit generates a Header property that raises change notifications, which the debug
    /// log listens to.
    /// </summary>
    [ObservableProperty]
    private string header = string.Empty;

    public DiagnosticEntryViewModel(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        Entry = entry;
        _timeZone = timeZone;
        Header = FormatHeader(entry, timeZone);
    }

    public IBrokerDiagnosticsEvent Entry { get; }

    /// <summary>
    /// Converted on every read; no value is stored.
    /// </summary>
    public string Time => TimeZoneInfo.ConvertTime(Entry.TimestampUtc, _timeZone).ToString("HH:mm:ss");
    public string Message => Entry.Message;

    /// <summary>
    /// Any severity not listed falls to the last brush.
    /// </summary>
    public string SeverityBrush => Entry.Severity switch
    {
        BrokerDiagnosticSeverity.Error => "#FF8A8A",
        BrokerDiagnosticSeverity.Warning => "#F5C66C",
        BrokerDiagnosticSeverity.Trace => "#89A6C7",
        _ => "#98DBAE"
    };

    public void SetTimeZone(TimeZoneInfo timeZone)
    {
        _timeZone = timeZone;
        Header = FormatHeader(Entry, timeZone);
        OnPropertyChanged(nameof(Time));
    }

    private static string FormatHeader(IBrokerDiagnosticsEvent entry, TimeZoneInfo timeZone)
    {
        var converted = TimeZoneInfo.ConvertTime(entry.TimestampUtc, timeZone);
        var source = string.IsNullOrWhiteSpace(entry.Source) ? "broker" : entry.Source;
        var instrument = ExtractInstrumentLabel(entry.Message);
        // A request id of 42 becomes " #42".
        var requestSuffix = entry.RequestId is { } request ? $" #{request}" : string.Empty;
        return string.IsNullOrWhiteSpace(instrument)
            ? $"{converted:HH:mm:ss} [{entry.Severity}] {source}{requestSuffix}"
            : $"{converted:HH:mm:ss} [{entry.Severity}] {source} {instrument}{requestSuffix}";
    }

    private static string ExtractInstrumentLabel(string message)
    {
        if (string.IsNullOrWhiteSpace(message))
            return string.Empty;

        var separator = message.IndexOf(':', StringComparison.Ordinal);
        // The colon must sit at index 1 through 32. "XYZ: rejected" gives "XYZ", while a message
        // with no colon gives an empty label.
        if (separator <= 0 || separator > 32)
            return string.Empty;

        var label = message[..separator].Trim();
        // Generic prefixes are rejected so they are not shown as instrument names.
        if (label.Length == 0
            || label.Equals("Warning", StringComparison.OrdinalIgnoreCase)
            || label.Equals("Error", StringComparison.OrdinalIgnoreCase)
            || label.Equals("Broker", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return label;
    }
}
