/*
 * Pairs a quote voice mode with its display label for selection.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record VoiceModeOptionViewModel(
    QuoteVoiceMode Mode,
    string Label);
