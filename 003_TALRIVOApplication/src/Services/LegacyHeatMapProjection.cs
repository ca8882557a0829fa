/*
 * Builds two ranked group views from a snapshot's stock rows and returns a copy of the snapshot
 * that carries both. Only rows whose security type is STK, in any case, take part. Each activity
 * group averages the non-zero changes of its fresh rows. Each industry group averages the non-zero
 * averages of its own activities rather than its rows, and both views carry breadth counts built
 * from the same freshness rule.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>Apply the legacy stock group aggregations.</summary>
public static class LegacyHeatMapProjection
{
    /// <summary>Add industry and activity groupings of the snapshot's stock rows.</summary>
    public static MarketAnalysisSnapshot Apply(MarketAnalysisSnapshot snapshot)
    {
        var rows = snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals(
            "STK",
            StringComparison.OrdinalIgnoreCase)).ToArray();

        // The tuple key uses default string equality, so activity groups are case-sensitive while
        // industry groups below ignore case. Groups with a null average sort last under the
        // descending order.
        var activities = rows
            .GroupBy(row => (Industry: GroupName(row.Classification.Industry),
                Activity: GroupName(row.Classification.Activity)))
            .Select(group => new SectorAnalysis(group.Key.Industry, group.Key.Activity,
                NonZeroAverage(group.Select(Change)), Breadth(group)))
            .OrderByDescending(group => group.ChangePercent)
            .ThenBy(group => group.Industry, StringComparer.OrdinalIgnoreCase)
            .ThenBy(group => group.Activity, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Every activity counts equally, whatever its row count: activities averaging 2% (ten
        // rows) and 4% (one row) give the industry 3%.
        var industries = rows
            .GroupBy(row => GroupName(row.Classification.Industry), StringComparer.OrdinalIgnoreCase)
            .Select(group => new SectorAnalysis(group.Key, string.Empty,
                NonZeroAverage(activities.Where(activity => activity.Industry.Equals(
                    group.Key, StringComparison.OrdinalIgnoreCase)).Select(
                    activity => activity.ChangePercent)),
                Breadth(group)))
            .OrderByDescending(group => group.ChangePercent)
            .ThenBy(group => group.Industry, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // The with expression keeps every other snapshot member and replaces only the two group
        // arrays.
        return snapshot with { Industries = industries, Activities = activities };
    }

    /// <summary>Only fresh rows contribute a change.</summary>
    private static decimal? Change(MarketScanRow row) => row.IsFresh ? row.ChangePercent : null;

    /// <summary>Fresh zero changes were excluded before averaging.</summary>
    private static decimal? NonZeroAverage(IEnumerable<decimal?> source)
    {
        // Nulls and exact zeros are dropped before averaging: [1, 0, null, 3] averages to 2. An
        // empty or all-zero source gives null, not 0.
        var values = source.Where(value => value is not null and not 0m)
            .Select(value => value!.Value).ToArray();
        return values.Length == 0 ? null : values.Average();
    }

    /// <summary>Net sign counts retain the legacy group-view header meaning.</summary>
    private static MarketBreadth Breadth(IEnumerable<MarketScanRow> source)
    {
        // Stale rows count in the total and as missing, never as up or down. Fresh zero changes
        // count here as unchanged even though the average ignores them.
        var values = source.Select(Change).ToArray();
        return new MarketBreadth(
            values.Length,
            values.Count(value => value.HasValue),
            values.Count(value => value > 0m),
            values.Count(value => value < 0m),
            values.Count(value => value == 0m),
            values.Count(value => value is null));
    }

    /// <summary>
    /// Blank or null names fall into one "Unclassified" group, and other names are trimmed so
    /// padded duplicates merge.
    /// </summary>
    private static string GroupName(string value) => string.IsNullOrWhiteSpace(value)
        ? "Unclassified" : value.Trim();
}
