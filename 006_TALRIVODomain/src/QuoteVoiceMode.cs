/*
 * Modes for voicing a quote. None, numbered zero, is the default.
 */
namespace TALRIVO.Domain;

public enum QuoteVoiceMode
{
    None = 0,
    RealTime = 1,
    RoundedOnly = 2,
    Timer = 3
}
