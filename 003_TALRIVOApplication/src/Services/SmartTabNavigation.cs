namespace TALRIVO.Application.Services;

/// <summary>Modal-free automatic tab switching that returns to the previous tab once the switch expires, unless the operator chose a tab.</summary>
public sealed class SmartTabNavigation
{
    private string? _returnTo, _automaticTab;
    private DateTimeOffset _expires;
    public string? Notify(string current, string target, DateTimeOffset now, bool enabled)
    {
        // Only one automatic switch is pending at a time; further notifications are ignored until
        // it ends.
        if (!enabled || current == target || _returnTo is not null) return null;
        _returnTo = current;
        _automaticTab = target;
        _expires = now.AddSeconds(20);
        return target;
    }
    public void OperatorSelected() { _returnTo = _automaticTab = null; }
    public string? Tick(string current, DateTimeOffset now)
    {
        // The switch back happens only after 20 seconds and only if the operator is still on the
        // automatic tab.
        if (_returnTo is null || now < _expires) return null;
        string? result = current == _automaticTab ? _returnTo : null;
        OperatorSelected();
        return result;
    }
}
