/*
 * Turns an instrument's latest quote into a French phrase for speech. Format picks the spoken
 * value from the voice preferences: the last price, or the change in points or percent against the
 * previous close. It then joins the optional display symbol, the number and a unit. FormatDecimal
 * splits the number into sign, integer and rounded fraction. FormatInteger spells integers through
 * milliard, million and mille groups, down to the French rules for values below one hundred.
 */
using System.Globalization;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class PriceSpeechFormatter
{
    public string Format(InstrumentRuntimeState state)
    {
        QuoteVoicePreferences voice = state.Preferences.Audio.Voice;
        QuoteTick? quote = state.Quote;
        if (quote is null)
        {
            return string.Empty;
        }

        // Without a positive previous close, both delta modes yield zero. For example, Last 105
        // and PreviousClose 100 give 5 points or 5 percent.
        decimal value = voice.ValueMode switch
        {
            QuoteVoiceValueMode.DeltaPoints
                => quote.PreviousClose is > 0 ? quote.Last - quote.PreviousClose.Value : 0m,
            QuoteVoiceValueMode.DeltaPercent
                => quote.PreviousClose is > 0 ? (quote.Last - quote.PreviousClose.Value) / quote.PreviousClose.Value * 100m : 0m,
            _ => quote.Last
        };
        // A zero change, including the case with no previous close, produces an empty phrase. A
        // last price of zero is still spoken.
        if (value == 0m && voice.ValueMode != QuoteVoiceValueMode.Last)
        {
            return string.Empty;
        }

        var parts = new List<string>();
        if (voice.IncludeInstrumentName && !string.IsNullOrWhiteSpace(state.Instrument.DisplaySymbol))
        {
            parts.Add(state.Instrument.DisplaySymbol);
        }

        // Preferences are clamped to 0–3 fraction digits and 0–5 dropped leading integer digits
        // before formatting.
        parts.Add(FormatDecimal(value, Math.Clamp(voice.FractionDigitsToSpeak, 0, 3), Math.Clamp(voice.IntegerDigitsToDrop, 0, 5)));
        if (voice.IncludeUnit)
        {
            string unit = voice.ValueMode switch
            {
                QuoteVoiceValueMode.DeltaPoints => "points",
                QuoteVoiceValueMode.DeltaPercent => "pour cent",
                _ => ResolveUnit(state.Instrument.Currency)
            };
            if (!string.IsNullOrWhiteSpace(unit))
            {
                parts.Add(unit);
            }
        }

        return string.Join(' ', parts.Where(part => !string.IsNullOrWhiteSpace(part)));
    }

    public static string FormatDecimal(decimal value, int fractionDigits, int integerDigitsToDrop = 0)
    {
        // The sign is spoken once at the front, and everything after works on the absolute value.
        string sign = value < 0 ? "moins " : string.Empty;
        value = Math.Abs(value);
        long integer = decimal.ToInt64(decimal.Truncate(value));
        string spokenInteger = FormatInteger(ApplyIntegerDrop(integer, integerDigitsToDrop));
        if (fractionDigits <= 0)
        {
            return sign + spokenInteger;
        }

        decimal factor = (decimal)Math.Pow(10, fractionDigits);
        // Fraction is rounded to the requested digits, e.g. 12.345 with 2 digits gives 35; leading
        // zeros are kept, so 12.05 is spoken as "douze virgule zéro cinq".
        int fraction = (int)Math.Round((value - decimal.Truncate(value)) * factor, MidpointRounding.AwayFromZero);
        if (fraction == 0)
        {
            return sign + spokenInteger;
        }
        // Rounding can carry into the integer. For example, 12.996 with 2 digits gives fraction
        // 100, so the integer is respoken as 13 and no fraction is said.
        if (fraction >= (int)factor)
        {
            spokenInteger = FormatInteger(ApplyIntegerDrop(integer + 1, integerDigitsToDrop));
            fraction = 0;
        }

        return fraction == 0
            ? sign + spokenInteger
            : sign + spokenInteger + " virgule "
                + string.Concat(Enumerable.Repeat("zéro ", fractionDigits - fraction.ToString(CultureInfo.InvariantCulture).Length))
                + FormatInteger(fraction);
    }

    public static string FormatInteger(long value)
    {
        if (value == 0)
        {
            return "zéro";
        }
        if (value < 0)
        {
            return "moins " + FormatInteger(Math.Abs(value));
        }

        var parts = new List<string>();
        // Groups are taken from largest to smallest, each spelled recursively. For example, 2 500
        // 000 gives "deux millions cinq cent mille". A lone thousand is "mille" rather than "un
        // mille".
        if (value >= 1_000_000_000)
        {
            long amount = value / 1_000_000_000;
            parts.Add(FormatInteger(amount) + " milliard" + (amount > 1 ? "s" : string.Empty));
            value %= 1_000_000_000;
        }
        if (value >= 1_000_000)
        {
            long amount = value / 1_000_000;
            parts.Add(FormatInteger(amount) + " million" + (amount > 1 ? "s" : string.Empty));
            value %= 1_000_000;
        }
        if (value >= 1_000)
        {
            long amount = value / 1_000;
            parts.Add(amount == 1 ? "mille" : FormatInteger(amount) + " mille");
            value %= 1_000;
        }
        if (value > 0)
        {
            parts.Add(FormatBelowThousand((int)value));
        }

        return string.Join(' ', parts);
    }

    private static string FormatBelowThousand(int value)
    {
        if (value < 100)
        {
            return FormatBelowHundred(value);
        }

        // One hundred is plain "cent", other hundreds are "N cent", so 250 gives "deux cent
        // cinquante".
        int hundreds = value / 100;
        int rest = value % 100;
        string prefix = hundreds == 1 ? "cent" : FormatBelowHundred(hundreds) + " cent";
        return rest == 0 ? prefix : prefix + " " + FormatBelowHundred(rest);
    }

    private static string FormatBelowHundred(int value)
    {
        // Values up to sixteen have their own words, and 17 to 19 are built as dix-sept and so on.
        // Values from 20 to 69 go through FormatTens. Values from 70 to 99 build on soixante and
        // quatre-vingt, so 71 gives "soixante et onze", 75 gives "soixante-quinze" and 91 gives
        // "quatre-vingt-onze".
        string[] ones = ["zéro", "un", "deux", "trois", "quatre", "cinq", "six", "sept", "huit", "neuf", "dix", "onze", "douze", "treize", "quatorze", "quinze", "seize"];
        if (value < ones.Length)
        {
            return ones[value];
        }
        if (value < 20)
        {
            return "dix-" + ones[value - 10];
        }
        if (value < 70)
        {
            return FormatTens(value, value / 10 * 10);
        }
        if (value < 80)
        {
            return value == 71 ? "soixante et onze" : "soixante-" + FormatBelowHundred(value - 60);
        }
        return value == 80 ? "quatre-vingts" : "quatre-vingt-" + FormatBelowHundred(value - 80);
    }

    private static string FormatTens(int value, int tens)
    {
        int rest = value - tens;
        string tensText = tens switch
        {
            20 => "vingt",
            30 => "trente",
            40 => "quarante",
            50 => "cinquante",
            60 => "soixante",
            _ => string.Empty
        };
        // A unit of one joins with "et", as in "vingt et un" for 21. Other units join with a
        // hyphen, as in "vingt-deux".
        return rest == 0 ? tensText : tensText + (rest == 1 ? " et un" : "-" + FormatBelowHundred(rest));
    }

    /// <summary>
    /// Removes leading decimal digits, so 4523 with 2 dropped leaves 23. Dropping at least as many
    /// digits as the number has yields 0.
    /// </summary>
    private static long ApplyIntegerDrop(long integer, int integerDigitsToDrop)
    {
        if (integerDigitsToDrop <= 0)
        {
            return integer;
        }

        string text = integer.ToString(CultureInfo.InvariantCulture);
        return integerDigitsToDrop >= text.Length ? 0 : long.Parse(text[integerDigitsToDrop..], CultureInfo.InvariantCulture);
    }

    private static string ResolveUnit(string currency)
    {
        // Currency codes are trimmed and upper-cased before matching. Any code other than EUR or
        // USD is voiced as points.
        return currency.Trim().ToUpperInvariant() switch
        {
            "EUR" => "euro",
            "USD" => "dollar",
            _ => "points"
        };
    }
}
