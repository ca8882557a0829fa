/*
 * Four quote highlight styles. The default value is Line.
 */
namespace TALRIVO.Domain;

public enum QuoteHighlightMode
{
    Line = 0,
    Foreground = 1,
    Background = 2,
    ValueBackground = 3
}
