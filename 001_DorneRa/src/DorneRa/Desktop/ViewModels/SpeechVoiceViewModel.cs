/*
 * A voice entry for display lists, built from a domain SpeechVoice.
 */
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed record SpeechVoiceViewModel(
    string Id,
    string Name,
    string Culture,
    bool IsDefault)
{
    /// <summary>
    /// When Culture is blank, the label is the name alone.
    /// </summary>
    public string Label => string.IsNullOrWhiteSpace(Culture)
        ? Name
        : Name + " · " + Culture;

    public static SpeechVoiceViewModel FromVoice(SpeechVoice voice) =>
        new(voice.Id, voice.Name, voice.Culture, voice.IsDefault);
}
