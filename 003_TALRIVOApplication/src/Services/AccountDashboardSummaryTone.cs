namespace TALRIVO.Application.Services;

/// <summary>
/// Tone of an account dashboard summary, where Neutral is zero and therefore the default.
/// </summary>
public enum AccountDashboardSummaryTone
{
    Neutral = 0,
    Positive = 1,
    Negative = 2
}
