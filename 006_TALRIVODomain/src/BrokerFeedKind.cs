/*
 * Kinds of broker data feed: quote, bars, tape and depth.
 */
namespace TALRIVO.Domain;

public enum BrokerFeedKind
{
    Quote = 0,
    Bars = 1,
    Tape = 2,
    Depth = 3
}
