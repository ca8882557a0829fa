/*
 * Choices of voiced value: last price, delta in points or in percent.
 */
namespace TALRIVO.Domain;

public enum QuoteVoiceValueMode
{
    Last = 0,
    DeltaPoints = 1,
    DeltaPercent = 2
}
