/*
 * Ranks stock groups per currency from scan rows that have both an industry and an activity.
 * Markets are handled in ordinal currency order. Within each market, industry-level ranks come
 * first, then the industry/activity board ranks.
 */
using TALRIVO.Domain;
namespace TALRIVO.Application.Services;
/// <summary>Applies the explicit board arithmetic to the active scan snapshot.</summary>
public static class AutoTradeGroupRanking
{
    public static IReadOnlyList<AutoTradeGroupRank> Build(IReadOnlyList<MarketScanRow> rows)
    {
        var stocks=rows.Where(row=>row.State.Instrument.SecurityType=="STK" && !string.IsNullOrWhiteSpace(row.Classification.Industry) && !string.IsNullOrWhiteSpace(row.Classification.Activity)).ToArray();
        var groups=new List<AutoTradeGroupRank>();
        foreach(var market in stocks.GroupBy(row=>row.State.Instrument.Currency.ToUpperInvariant()).OrderBy(group=>group.Key,StringComparer.Ordinal))
        {
            // Each board cell averages the change percent of only its fresh rows with a value. It
            // keeps that count as observed and the full row count as total.
            var board=market.GroupBy(row=>(Industry:row.Classification.Industry.Trim(),Activity:row.Classification.Activity.Trim())).Select(group=>{var fresh=group.Where(row=>row.IsFresh && row.ChangePercent!=null).Select(row=>row.ChangePercent!.Value).ToArray();return new AutoTradeGroupRank(market.Key,group.Key.Industry,group.Key.Activity,fresh.Length==0?null:fresh.Average(),fresh.Length,group.Count(),AutoTradeGroupDirection.None);}).ToArray();
            // An industry's percent is the plain mean of its cells' averages, not of the stocks
            // themselves. Cells without an average drop out of it, though their stock counts still
            // add in.
            var industryGroups=board.GroupBy(item=>item.Industry).Select(group=>{var defined=group.Where(item=>item.ChangePercent is not null).Select(item=>item.ChangePercent!.Value).ToArray();return new AutoTradeGroupRank(market.Key,group.Key,"",defined.Length==0?null:defined.Average(),group.Sum(item=>item.ObservedStocks),group.Sum(item=>item.TotalStocks),AutoTradeGroupDirection.None);}).ToArray();
            groups.AddRange(Rank(industryGroups));groups.AddRange(Rank(board));
        }
        return groups;
    }
    private static IEnumerable<AutoTradeGroupRank> Rank(IReadOnlyList<AutoTradeGroupRank> groups)
    {
        // Equal percents are ordered by ordinal industry, then activity, so the labels stay
        // stable.
        var ranked=groups.Where(item=>item.ChangePercent is not null).OrderByDescending(item=>item.ChangePercent).ThenBy(item=>item.Industry,StringComparer.Ordinal).ThenBy(item=>item.Activity,StringComparer.Ordinal).ToArray();
        // The top half rounded down is Strong and the bottom half is Weak, and any middle entry is
        // Balanced. For example, with 5 entries 5/2=2, so indices 0 and 1 are Strong, 3 and 4 are
        // Weak, and 2 is Balanced. A single entry is Balanced.
        for(var i=0;i<ranked.Length;i++)yield return ranked[i] with {Direction=i<ranked.Length/2?AutoTradeGroupDirection.Strong:i>=ranked.Length-ranked.Length/2?AutoTradeGroupDirection.Weak:AutoTradeGroupDirection.Balanced};
        // Groups without a percent go last, unranked, with their direction left as None.
        foreach(var group in groups.Where(item=>item.ChangePercent is null).OrderBy(item=>item.Industry,StringComparer.Ordinal).ThenBy(item=>item.Activity,StringComparer.Ordinal))yield return group;
    }
}
