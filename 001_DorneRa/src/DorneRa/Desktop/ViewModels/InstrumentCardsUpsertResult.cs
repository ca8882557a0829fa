/*
 * Value-equality record pairing a card view model with two boolean flags.
 */
namespace DorneRa.Desktop.ViewModels
{
    public sealed record InstrumentCardsUpsertResult(
    InstrumentCardViewModel Card,
    bool Created,
    bool WasSelected
);
}
