using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Xunit;

namespace TALRIVO.Tests.Application;

/// <summary>
/// A campaign is captured once, before any of its cases runs.
/// </summary>
public sealed class BacktestCampaignTests
{
    /// <summary>
    /// The padded label and the +01:00 study start let the tests see Capture trim names and convert
    /// times to UTC. Each case gets its own configuration.
    /// </summary>
    private static BacktestCampaign Campaign(params string[] names) => new()
    {
        SchemaVersion = 1,
        Label = "  Opening drive  ",
        Recordings = ["day-1.sqlite"],
        Cases = [.. names.Select(name => new BacktestCampaignCase(name, new BacktestConfiguration
        {
            StudyStartUtc = new DateTimeOffset(2025, 1, 6, 10, 0, 0, TimeSpan.FromHours(1))
        }))]
    };

    [Fact]
    public void Capture_trims_names_and_stores_study_bounds_in_utc()
    {
        var captured = BacktestCampaignValidation.Capture(Campaign(" Tight stop "));

        Assert.Equal("Opening drive", captured.Label);
        var item = Assert.Single(captured.Cases);
        Assert.Equal("Tight stop", item.Name);
        // 10:00 at +01:00 has to come back with a zero offset. Only the offset is checked, not the
        // clock time.
        Assert.Equal(TimeSpan.Zero, item.Configuration.StudyStartUtc!.Value.Offset);
    }

    /// <summary>
    /// "a " is not blank, so its refusal shows that names are compared after trimming and without
    /// regard to case.
    /// </summary>
    [Theory]
    [InlineData("A", "a ")]
    [InlineData("A", "")]
    public void Capture_refuses_blank_or_repeated_case_names(string first, string second) =>
        Assert.Throws<ArgumentException>(() => BacktestCampaignValidation.Capture(Campaign(first, second)));

    [Fact]
    public void Capture_refuses_an_empty_or_oversized_campaign()
    {
        Assert.Throws<ArgumentException>(() => BacktestCampaignValidation.Capture(Campaign()));
        // These are MaximumCases + 1 distinct names, so only the count can cause the refusal.
        var names = Enumerable.Range(0, BacktestCampaignValidation.MaximumCases + 1).Select(index => "case " + index).ToArray();
        Assert.Throws<ArgumentException>(() => BacktestCampaignValidation.Capture(Campaign(names)));
    }

    /// <summary>
    /// The two recordings are byte-for-byte equal file names.
    /// </summary>
    [Fact]
    public void Capture_refuses_a_recording_listed_twice() =>
        Assert.Throws<ArgumentException>(() => BacktestCampaignValidation.Capture(
            Campaign("A") with { Recordings = ["day-1.sqlite", "day-1.sqlite"] }));
}
