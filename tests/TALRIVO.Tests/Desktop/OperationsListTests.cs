using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Desktop;

/// <summary>The main window's list of broker operations, capped at 250 entries.</summary>
public sealed class OperationsListTests
{
    /// <summary>
    /// Past midnight the newest operation's header (00:00:05) sorts last; the full list then drops
    /// the oldest operation, not the one that just arrived.
    /// </summary>
    [Fact]
    public void FullListPastMidnightKeepsTheNewestOperation()
    {
        var operations = new OperationsViewModel();
        var evening = new DateTimeOffset(2026, 12, 14, 23, 50, 0, TimeSpan.Zero);
        for (var i = 0; i < 250; i++)
            operations.Upsert(new BrokerOperationSnapshot { OperationId = $"op-{i}", Operation = "Subscribe", LastUpdatedUtc = evening.AddSeconds(i) }, TimeZoneInfo.Utc);

        operations.Upsert(new BrokerOperationSnapshot { OperationId = "after-midnight", Operation = "Subscribe", LastUpdatedUtc = evening.AddMinutes(10).AddSeconds(5) }, TimeZoneInfo.Utc);

        var ids = operations.Operations.Select(operation => operation.OperationId).ToArray();
        Assert.Equal(250, ids.Length);
        Assert.Contains("after-midnight", ids);
        Assert.DoesNotContain("op-0", ids);
    }
}
