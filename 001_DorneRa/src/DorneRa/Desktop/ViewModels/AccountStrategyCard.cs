/*
 * Positional record grouping five strings, compared by value equality.
 */
namespace DorneRa.Desktop.ViewModels;

public sealed record AccountStrategyCard(
    string Strategy,
    string Risk,
    string Active,
    string Other,
    string Evidence);
