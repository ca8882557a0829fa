namespace TALRIVO.Collector.Desktop;

public sealed partial class CollectionProgressView
{
    /// <summary>
    /// Runs on every update and once a second: elapsed time keeps counting between updates, the
    /// estimate counts down from the time it was made, and a wait shows how long it still lasts.
    /// </summary>
    private void RefreshTime()
    {
        var now = DateTimeOffset.UtcNow;
        _elapsed.Text = $"Elapsed · {Duration(ElapsedNow())}";
        _eta.Text = _value.Stage == CollectionStage.Finished ? "Finished"
            : _value.Remaining is { } remaining ? $"About {Duration(remaining - (now - _value.UpdatedAt))} left"
            : "Estimating time left…";
        _wait.Text = _value.WaitUntil is { } until && until > now ? $"{_value.Message} · {Duration(until - now)} left" : "";
        _wait.IsVisible = _wait.Text.Length > 0;
    }
}
