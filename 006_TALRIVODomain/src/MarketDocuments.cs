/*
 * Opening and range gap states; Unknown, declared first, is each enum's default.
 */
namespace TALRIVO.Domain;
public enum OpeningGapState{Unknown,NoGap,Open,PartiallyFilled,Filled}
public enum RangeGapState{Unknown,Bullish,Bearish,Filled}
