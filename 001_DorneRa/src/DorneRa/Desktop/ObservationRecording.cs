using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

/// <summary>
/// One row in the header combo's strat drop-down: a discovered
/// recording, stamped with its human label.
/// </summary>
/// <param name="Path">The recording file's path.</param>
/// <param name="Prefix">Scan diagnostics for the recording.</param>
/// <param name="Header">The raw, unreconciled discovered header.</param>
/// <param name="Label">The operator's label for the recording.</param>
public sealed record ObservationRecording(
    string Path,
    StrategyObservationPrefix Prefix,
    StrategyObservationHeader Header,
    string Label);
