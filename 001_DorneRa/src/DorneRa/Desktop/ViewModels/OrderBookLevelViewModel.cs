/*
 * One order book row: formatted bid and ask text, plus raw bid and ask quantities.
 */
using System.Runtime.CompilerServices;

namespace DorneRa.Desktop.ViewModels;

public sealed record OrderBookLevelViewModel(
    string BidSize,
    string BidPrice,
    string AskPrice,
    string AskSize,
    decimal BidQuantity,
    decimal AskQuantity);
