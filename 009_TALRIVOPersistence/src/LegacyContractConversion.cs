using System;
using System.Collections.Generic;
using System.Linq;
using TALRIVO.Domain;
namespace TALRIVO.Persistence;
public sealed record LegacyContractCandidate(LegacyContractPresetRow Source, ResolvedInstrument Instrument, QuotePreferences Preferences);
public sealed record LegacyContractReview(string Sha256, int SourceRows, int AvailableRows, IReadOnlyList<LegacyContractCandidate> Selected, IReadOnlyList<string> Errors)
{
    public IReadOnlyList<LegacyFutureContractRequest> FutureRequests { get; init; } = [];
    /// <summary>
    /// A preset needs no errors and between 1 and 500 selected contracts.
    /// </summary>
    public bool CanCreate => Errors.Count == 0 && Selected.Count is > 0 and <= 500;
}
public static class LegacyContractPresetConversion
{
    public static WorkspacePreset Create(LegacyContractReview review, WorkspacePreset current, string name, string sourceCopyId)
    {
        name = name.Trim();
        if (!review.CanCreate) throw new InvalidOperationException("Resolve all review errors before creating a preset.");
        // The length check runs on the trimmed name, so a name of only spaces is rejected.
        if (name is { Length: < 1 or > 80 }) throw new ArgumentException("Preset name must contain 1–80 characters.");
        // The source-copy id must be 32 hex digits with no hyphens ("N" format).
        if (!Guid.TryParseExact(sourceCopyId, "N", out _)) throw new ArgumentException("A verified source-copy id is required.");
        var instruments = review.Selected.Select(row => row.Instrument).ToList();
        var items = instruments.Select((instrument, index) => new WorkspaceItemLayout
        {
            ItemId = instrument.StableKey,
            ReferenceKey = instrument.StableKey,
            X = index % 3 * WorkspacePanelLayout.FootprintWidth,
            Y = index / 3 * WorkspacePanelLayout.FootprintHeight
        }).ToList();
        return new() {
            Name = name, Layout = current.Layout with { WorkspaceName = name, Items = items, Panels = [], Benchmarks = [] },
            Instruments = instruments,
            Preferences = review.Selected.ToDictionary(row => row.Instrument.StableKey, row => row.Preferences, StringComparer.OrdinalIgnoreCase),
            LegacyContracts = new(review.Sha256, sourceCopyId, review.SourceRows, review.AvailableRows,
                review.Selected.Select(row => row.Source).ToList())
        };
    }
}
