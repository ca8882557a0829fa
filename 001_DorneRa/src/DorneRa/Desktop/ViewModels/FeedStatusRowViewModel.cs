namespace DorneRa.Desktop.ViewModels;
/// <summary>
/// Immutable label, state, brush and pulse flag for one feed status row.
/// </summary>
public sealed record FeedStatusRowViewModel(string Label,string State,string Brush,bool IsPulsing);
