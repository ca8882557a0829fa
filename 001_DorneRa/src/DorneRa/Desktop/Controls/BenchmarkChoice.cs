/*
 * A benchmark option pairing a lookup key with its display label.
 */
using DorneRa.Desktop.Controls;

namespace DorneRa.Desktop.Controls;

public sealed record BenchmarkChoice(string Key, string Label);
