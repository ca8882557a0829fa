// Stand-in for Interactive Brokers TWS / IB Gateway: the simulated market it serves. US stocks,
// the CAC 40, Dow Jones and bitcoin reference indices, EUR.USD on IDEALPRO and the futures ES and
// YM (USD), FCE (CAC 40, EUR, MONEP), FESX (EUR, EUREX), CL (NYMEX) and GC (COMEX); each future
// lists expired and live contracts around today, the first live one being the front month. Every
// price, size, bar and tick is a fixed function of the instrument and the second, so live and
// historical answers agree with each other.
// Hours: every venue trades all day, every day of the week: one session per calendar day in the
// venue's time zone, 00:00 to 24:00, both liquid and trading hours (US/Eastern for stocks, NYMEX,
// COMEX and IDEALPRO; US/Central for CME and CBOT; Europe/Paris for MONEP; Europe/Berlin for
// EUREX). Contract details carry them in IB's form ("20261213:0000-20261214:0000;..."), from 30
// days back to 7 days ahead; historical schedules and regular-hours history keep to them.
using System.Globalization;
using IBApi;

namespace IbGateway;

public sealed record Listing(
    int ConId, string Symbol, string SecType, string Exchange, string PrimaryExch, string LongName,
    double BasePrice, double MinTick, string Multiplier = "", string Expiry = "", string LocalSymbol = "",
    string Isin = "", string TimeZone = "US/Eastern", string Currency = "USD", string TradingClass = "")
{
    public string Class => TradingClass.Length > 0 ? TradingClass : Symbol;
    public double PointValue => double.TryParse(Multiplier, CultureInfo.InvariantCulture, out var value) ? value : 1;

    public Contract ToContract() => new()
    {
        ConId = ConId, Symbol = Symbol, SecType = SecType, Exchange = Exchange, PrimaryExch = PrimaryExch,
        Currency = Currency, LocalSymbol = LocalSymbol.Length > 0 ? LocalSymbol : Symbol,
        TradingClass = Class, Multiplier = Multiplier, LastTradeDateOrContractMonth = Expiry
    };

    public ContractDetails ToDetails()
    {
        var hours = Hours();
        return new()
        {
            Contract = ToContract(), MarketName = Symbol, MinTick = MinTick, LongName = LongName,
            ContractMonth = Expiry.Length >= 6 ? Expiry[..6] : "", TimeZoneId = TimeZone,
            ValidExchanges = Exchange + "," + PrimaryExch, OrderTypes = "LMT,MKT,STP,STP LMT,TRAIL",
            TradingHours = hours, LiquidHours = hours
        };
    }

    /// <summary>The venue's sessions in IB's form, from 30 days back to 7 days ahead of today in its zone.</summary>
    public string Hours()
    {
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, SimulatedMarket.Zone(TimeZone)).DateTime);
        return string.Join(";", SimulatedMarket.Schedule(this, today.AddDays(-30), today.AddDays(7), true).Select(session =>
            session.StartDateTime[..8] + ":" + session.StartDateTime[9..14].Replace(":", "") + "-" +
            session.EndDateTime[..8] + ":" + session.EndDateTime[9..14].Replace(":", "")));
    }
}

public sealed record Book(double Bid, double Ask, decimal BidSize, decimal AskSize, double Last, decimal LastSize);

public sealed class SimulatedMarket
{
    private static readonly Listing EurUsd = new(1201, "EUR", "CASH", "IDEALPRO", "IDEALPRO", "EUROPEAN MONETARY UNION EURO", 1.08, 0.00005,
        LocalSymbol: "EUR.USD", TradingClass: "EUR.USD");

    /// <summary>US dollars per unit of the listing's currency in the given second (the account keeps USD).</summary>
    public static double UsdRate(Listing listing, long second) => listing.Currency == "EUR" ? Price(EurUsd, second) : 1;

    public IReadOnlyList<Listing> Listings { get; }

    public SimulatedMarket(DateTimeOffset now)
    {
        var listings = new List<Listing>
        {
            new(1001, "AAPL", "STK", "SMART", "NASDAQ", "APPLE INC", 190, 0.01, Isin: "US0378331005"),
            new(1002, "MSFT", "STK", "SMART", "NASDAQ", "MICROSOFT CORP", 410, 0.01, Isin: "US5949181045"),
            new(1003, "NVDA", "STK", "SMART", "NASDAQ", "NVIDIA CORP", 120, 0.01, Isin: "US67066G1040"),
            new(1004, "AMZN", "STK", "SMART", "NASDAQ", "AMAZON.COM INC", 180, 0.01, Isin: "US0231351067"),
            new(1005, "SPY", "STK", "SMART", "ARCA", "SPDR S&P 500 ETF TRUST", 520, 0.01, Isin: "US78462F1030")
        };
        listings.AddRange([
            new(1101, "CAC40", "IND", "MONEP", "MONEP", "CAC 40 INDEX", 7500, 0.01, TimeZone: "Europe/Paris", Currency: "EUR"),
            new(1102, "INDU", "IND", "CME", "CME", "DOW JONES INDUSTRIAL AVERAGE", 42000, 0.01, TimeZone: "US/Central"),
            new(1103, "BRTI", "IND", "CME", "CME", "CME CF BITCOIN REAL TIME INDEX", 95000, 0.01, TimeZone: "US/Central"),
            EurUsd
        ]);
        // Each future: two expired contracts and four live ones, quarterly or monthly.
        Futures(listings, now, 500_000_000, "ES", "CME", "E-mini S&P 500", 5250, 0.25, "50", 3, "US/Central");
        Futures(listings, now, 510_000_000, "YM", "CBOT", "E-mini Dow Jones $5", 42000, 1, "5", 3, "US/Central");
        Futures(listings, now, 520_000_000, "CAC40", "MONEP", "CAC 40 index future", 7500, 0.5, "10", 1, "Europe/Paris", "EUR", "FCE");
        Futures(listings, now, 530_000_000, "ESTX50", "EUREX", "Euro Stoxx 50 future", 5000, 1, "10", 3, "Europe/Berlin", "EUR", "FESX");
        Futures(listings, now, 540_000_000, "CL", "NYMEX", "Light Sweet Crude Oil", 75, 0.01, "1000", 1, "US/Eastern");
        Futures(listings, now, 550_000_000, "GC", "COMEX", "Gold", 2400, 0.1, "100", 1, "US/Eastern");
        Listings = listings;
    }

    private static void Futures(List<Listing> listings, DateTimeOffset now, int baseId, string symbol, string exchange, string name,
        double price, double tick, string multiplier, int months, string zone, string currency = "USD", string tradingClass = "")
    {
        var month = new DateTime(now.Year, (now.Month - 1) / months * months + months, 1);
        for (var step = -2; step < 4; step++)
        {
            var contractMonth = month.AddMonths(months * step);
            var prefix = tradingClass.Length > 0 ? tradingClass : symbol;
            listings.Add(new(baseId + contractMonth.Year * 100 + contractMonth.Month, symbol, "FUT", exchange, exchange, name, price, tick,
                multiplier, ThirdFriday(contractMonth).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                prefix + "FGHJKMNQUVXZ"[contractMonth.Month - 1] + contractMonth.Year % 10, TimeZone: zone, Currency: currency,
                TradingClass: tradingClass));
        }
    }

    private static DateTime ThirdFriday(DateTime month)
    {
        var first = new DateTime(month.Year, month.Month, 1);
        return first.AddDays(((int)DayOfWeek.Friday - (int)first.DayOfWeek + 7) % 7 + 14);
    }

    public static bool Expired(Listing listing, DateTimeOffset now) =>
        listing.Expiry.Length > 0 && string.CompareOrdinal(listing.Expiry, now.UtcDateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture)) < 0;

    public Listing? Find(int conId) => Listings.FirstOrDefault(listing => listing.ConId == conId);

    /// <summary>Every listing that the contract's filled-in fields select, as contract details requests do.</summary>
    public IReadOnlyList<Listing> Match(Contract c, DateTimeOffset now)
    {
        static bool Same(string asked, params string[] values) =>
            string.IsNullOrWhiteSpace(asked) || values.Any(value => string.Equals(asked.Trim(), value, StringComparison.OrdinalIgnoreCase));
        if (c.ConId > 0) return Listings.Where(listing => listing.ConId == c.ConId).ToArray();
        return Listings.Where(listing =>
            (c.SecIdType.Equals("ISIN", StringComparison.OrdinalIgnoreCase)
                ? listing.Isin.Length > 0 && Same(c.SecId, listing.Isin)
                : !string.IsNullOrWhiteSpace(c.Symbol) || !string.IsNullOrWhiteSpace(c.LocalSymbol)) &&
            Same(c.Symbol, listing.Symbol) && Same(c.LocalSymbol, listing.LocalSymbol, listing.Symbol) &&
            Same(c.SecType, listing.SecType) && Same(c.Currency, listing.Currency) &&
            Same(c.Exchange, listing.Exchange, listing.PrimaryExch, listing.SecType == "FUT" ? "GLOBEX" : listing.Exchange) &&
            Same(c.PrimaryExch, listing.PrimaryExch) && Same(c.TradingClass, listing.Class) && Same(c.Multiplier, listing.Multiplier) &&
            (string.IsNullOrWhiteSpace(c.LastTradeDateOrContractMonth) || listing.Expiry.StartsWith(c.LastTradeDateOrContractMonth.Trim(), StringComparison.Ordinal)) &&
            (c.IncludeExpired || !Expired(listing, now))).ToArray();
    }

    public IReadOnlyList<Listing> Search(string pattern, DateTimeOffset now) =>
        Listings.Where(listing => !Expired(listing, now) && pattern.Trim().Length > 0 &&
                (listing.Symbol.StartsWith(pattern.Trim(), StringComparison.OrdinalIgnoreCase) ||
                 listing.LongName.Contains(pattern.Trim(), StringComparison.OrdinalIgnoreCase)))
            .GroupBy(listing => (listing.Symbol, listing.SecType, listing.Class)).Select(group => group.OrderBy(listing => listing.Expiry).First()).ToArray();

    private static double Noise(int conId, long second, int salt)
    {
        // SplitMix64 finaliser: the same value in every process, unlike HashCode.
        var x = (ulong)second * 0x9E3779B97F4A7C15UL ^ (ulong)conId << 20 ^ (ulong)salt;
        x = (x ^ x >> 30) * 0xBF58476D1CE4E5B9UL;
        x = (x ^ x >> 27) * 0x94D049BB133111EBUL;
        return (x ^ x >> 31) / (double)ulong.MaxValue;
    }

    private static double Round(double value, double tick) => Math.Round(Math.Round(value / tick) * tick, 6);

    /// <summary>The trade price in the given Unix second.</summary>
    public static double Price(Listing listing, long second)
    {
        double t = second;
        var drift = 0.015 * Math.Sin(t / 5400 + listing.ConId) + 0.004 * Math.Sin(t / 420 + listing.ConId * 0.7)
            + 0.0006 * (2 * Noise(listing.ConId, second, 0) - 1);
        return Round(listing.BasePrice * (1 + drift), listing.MinTick);
    }

    public static decimal Size(Listing listing, long second) =>
        1 + (decimal)Math.Floor(Noise(listing.ConId, second, 1) * (listing.SecType == "FUT" ? 20 : 400));

    public static Book Quote(Listing listing, long second)
    {
        var last = Price(listing, second);
        return new(Round(last - listing.MinTick, listing.MinTick), Round(last + listing.MinTick, listing.MinTick),
            Size(listing, second + 7) * 3, Size(listing, second + 13) * 3, last, Size(listing, second));
    }

    /// <summary>Depth row i of each side around the quote of the given second.</summary>
    public static (double Price, decimal Size) Depth(Listing listing, long second, int side, int row)
    {
        var quote = Quote(listing, second);
        return side == 1
            ? (Round(quote.Bid - row * listing.MinTick, listing.MinTick), Size(listing, second * 31 + row) * 5)
            : (Round(quote.Ask + row * listing.MinTick, listing.MinTick), Size(listing, second * 37 + row) * 5);
    }

    /// <summary>OHLC, volume, trade count and WAP of the trades in [start, end), sampled sparsely for long bars.</summary>
    public static Bar Bar(Listing listing, long start, long end, string time)
    {
        var step = Math.Max(1, (end - start) / 300);
        double open = Price(listing, start), high = open, low = open, close = open, notional = 0;
        decimal volume = 0;
        var count = 0;
        for (var second = start; second < end; second += step)
        {
            var price = Price(listing, second);
            var size = Size(listing, second) * step;
            high = Math.Max(high, price); low = Math.Min(low, price); close = price;
            volume += size; notional += price * (double)size; count += (int)step;
        }
        return new Bar(time, open, high, low, close, volume, count, volume == 0 ? 0 : Math.Round((decimal)(notional / (double)volume), 4));
    }

    public static long BarSeconds(string barSize)
    {
        var parts = barSize.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2 || !int.TryParse(parts[0], out var count) || count <= 0) return 0;
        return parts[1].TrimEnd('s') switch
        {
            "sec" => count,
            "min" => count * 60L,
            "hour" => count * 3600L,
            "day" => count * 86400L,
            "week" => count * 604800L,
            "month" => count * 2592000L,
            _ => 0
        };
    }

    public static long DurationSeconds(string duration)
    {
        var parts = duration.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2 || !long.TryParse(parts[0], out var count) || count <= 0) return 0;
        return parts[1].ToUpperInvariant() switch
        {
            "S" => count, "D" => count * 86400, "W" => count * 604800, "M" => count * 2592000, "Y" => count * 31536000, _ => 0
        };
    }

    /// <summary>Reads "yyyyMMdd HH:mm:ss[ zone]" or "yyyyMMdd-HH:mm:ss" (UTC); empty means now.</summary>
    public static DateTimeOffset? ParseTime(string value, DateTimeOffset now)
    {
        value = value.Trim();
        if (value.Length == 0) return now;
        if (value.Length < 17) return null;
        if (!DateTime.TryParseExact(value[..17].Replace('-', ' '), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
            return null;
        var zoneName = value[17..].Trim();
        var zone = zoneName is "" or "UTC" or "GMT" ? TimeZoneInfo.Utc : Zone(zoneName);
        return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), zone), TimeSpan.Zero);
    }

    public static TimeZoneInfo Zone(string name) => TimeZoneInfo.FindSystemTimeZoneById(name switch
    {
        "US/Eastern" => "America/New_York",
        "US/Central" => "America/Chicago",
        _ => name
    });

    /// <summary>The UTC [start, end) seconds of the sessions around [from, to], oldest first.</summary>
    public static (long Start, long End)[] SessionSeconds(Listing listing, long from, long to, bool regularHours)
    {
        var zone = Zone(listing.TimeZone);
        DateOnly Day(long unix) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(unix), zone).DateTime);
        long Utc(string local) => new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(
            DateTime.ParseExact(local, "yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture), zone)).ToUnixTimeSeconds();
        return Schedule(listing, Day(from).AddDays(-1), Day(to).AddDays(1), regularHours)
            .Select(session => (Utc(session.StartDateTime), Utc(session.EndDateTime)))
            .Where(session => session.Item2 > from && session.Item1 <= to).ToArray();
    }

    /// <summary>
    /// The venue's sessions whose reference day lies in [from, to]: one per day of the week, the
    /// whole day in the venue's zone (see the top of this file), regular hours or not.
    /// </summary>
    public static HistoricalSession[] Schedule(Listing listing, DateOnly from, DateOnly to, bool regularHours)
    {
        var sessions = new List<HistoricalSession>();
        for (var day = from; day <= to; day = day.AddDays(1))
        {
            var (start, end) = (day.ToDateTime(TimeOnly.MinValue), day.AddDays(1).ToDateTime(TimeOnly.MinValue));
            sessions.Add(new(start.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture),
                end.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture), day.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
        }
        return [.. sessions];
    }
}
