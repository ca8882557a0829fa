/*
 * Immutable set of display strings for one account strategy card.
 */
namespace TALRIVO.Desktop.ViewModels;

public sealed record AccountStrategyCard(
    string Strategy,
    string Risk,
    string Active,
    string Other,
    string Evidence);
