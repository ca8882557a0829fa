/*
 * Names one legacy exchange column and its value kind, which defaults to text.
 */
namespace TALRIVO.Persistence;

public sealed record LegacyExchangeColumn(string Name, LegacyExchangeValueKind Kind = LegacyExchangeValueKind.Text);
