using TALRIVO.Domain;

namespace DorneRa.Desktop.Shutdown;

public enum AutoShutdownAction
{
    None,
    ShowWarning,
    CloseNow
}

/// <summary>
/// The daily automatic close: the next occurrence of the set time of day, a warning five minutes
/// before it, and the close once it is due. Postpone moves the close a quarter of an hour on;
/// skipping tonight moves it to the same time the next day.
/// </summary>
internal sealed class AutoShutdownPlanner
{
    private static readonly TimeSpan WarningLead = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan PostponeStep = TimeSpan.FromMinutes(15);
    private AutoShutdownSettings _settings = new();
    private bool _warned;

    public AutoShutdownPlanner(AutoShutdownSettings settings, DateTime now) => Apply(settings, now);

    public DateTime? Due { get; private set; }

    public void Apply(AutoShutdownSettings settings, DateTime now)
    {
        _settings = settings;
        _warned = false;
        Due = settings.Enabled ? Next(settings.Time, now) : null;
    }

    public AutoShutdownAction Tick(DateTime now)
    {
        if (Due is not { } due)
            return AutoShutdownAction.None;
        if (now >= due)
        {
            // The next close is planned at once, so a close that does not happen is not
            // requested again at every tick.
            Due = Next(_settings.Time, now);
            _warned = false;
            return AutoShutdownAction.CloseNow;
        }
        if (_warned || now < due - WarningLead)
            return AutoShutdownAction.None;
        _warned = true;
        return AutoShutdownAction.ShowWarning;
    }

    public void Postpone(DateTime now)
    {
        Due = now + PostponeStep;
        _warned = false;
    }

    public void SkipTonight()
    {
        if (Due is { } due)
            Due = Next(_settings.Time, due);
        _warned = false;
    }

    private static DateTime Next(TimeOnly time, DateTime after)
    {
        var day = after.Date + time.ToTimeSpan();
        return day > after ? day : day.AddDays(1);
    }
}
