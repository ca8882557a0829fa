// Stand-in for Interactive Brokers TWS / IB Gateway: the paper account it keeps. Orders are
// matched against the simulated market's quotes (market at once, limit when the quote reaches the
// limit, stop when the last trade reaches the stop); bracket children wait for their parent and
// cancel each other, as one-cancels-all groups do. Fills move cash, positions and realized P&L.
using System.Globalization;
using IBApi;

namespace IbGateway;

public sealed class PaperOrder
{
    public required Listing Listing { get; init; }
    public required Order Order { get; set; }
    public string Status { get; set; } = "";
    public bool Transmitted { get; set; }
    public decimal Filled { get; set; }
    public double AverageFillPrice { get; set; }
    public bool Triggered { get; set; }
    public bool Terminal => Status is "Filled" or "Cancelled" or "Inactive";

    /// <summary>A GTD order lapses at its GoodTillDate, written "yyyyMMdd-HH:mm:ss" in UTC or "yyyyMMdd HH:mm:ss zone".</summary>
    public bool Expired(DateTimeOffset now) => Order.Tif == "GTD" && SimulatedMarket.ParseTime(Order.GoodTillDate, now) is { } until && until <= now;
    public (int ClientId, int OrderId) Key => (Order.ClientId, Order.OrderId);
}

public sealed class PaperPosition
{
    public required Listing Listing { get; init; }
    public decimal Quantity { get; set; }
    /// <summary>Per unit, in price terms; reported times the multiplier as IB does.</summary>
    public double AveragePrice { get; set; }
    public double Realized { get; set; }
}

public sealed record PaperFill(PaperOrder Order, Execution Execution, CommissionAndFeesReport Commission);

public sealed class PaperAccount
{
    /// <summary>
    /// A fixed paper account number; IB reports the logged-in account's own number.
    /// </summary>
    public const string Id = "DU1234567";
    public const string Currency = "USD";
    private long _permId = 900_000;
    private long _execSequence;

    public double Cash { get; private set; } = 100_000;
    public double Realized { get; private set; }
    public Dictionary<(int ClientId, int OrderId), PaperOrder> Orders { get; } = [];
    public Dictionary<int, PaperPosition> Positions { get; } = [];
    public List<PaperFill> Fills { get; } = [];

    public long NextPermId() => ++_permId;

    /// <summary>Open P&amp;L in US dollars.</summary>
    public double Unrealized(long second) => Positions.Values.Sum(p =>
        (double)p.Quantity * (SimulatedMarket.Price(p.Listing, second) - p.AveragePrice) * p.Listing.PointValue * SimulatedMarket.UsdRate(p.Listing, second));

    /// <summary>In the listing's currency.</summary>
    public double MarketValue(PaperPosition p, long second) =>
        (double)p.Quantity * SimulatedMarket.Price(p.Listing, second) * p.Listing.PointValue;

    /// <summary>Cash plus stock market values plus open futures P&amp;L, in US dollars.</summary>
    public double NetLiquidation(long second) => Cash + Positions.Values.Sum(p => p.Listing.SecType == "FUT"
        ? (double)p.Quantity * (SimulatedMarket.Price(p.Listing, second) - p.AveragePrice) * p.Listing.PointValue * SimulatedMarket.UsdRate(p.Listing, second)
        : MarketValue(p, second) * SimulatedMarket.UsdRate(p.Listing, second));

    public IEnumerable<(string Key, string Value)> Values(long second)
    {
        string Money(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);
        var net = NetLiquidation(second);
        var gross = Positions.Values.Sum(p => Math.Abs(MarketValue(p, second)) * SimulatedMarket.UsdRate(p.Listing, second));
        // Margin is a flat quarter of gross position value here; IB sets it by product and
        // exchange rules.
        var margin = gross * 0.25;
        yield return ("AccountReady", "true");
        yield return ("AccountType", "INDIVIDUAL");
        yield return ("NetLiquidation", Money(net));
        yield return ("TotalCashValue", Money(Cash));
        yield return ("CashBalance", Money(Cash));
        yield return ("EquityWithLoanValue", Money(net));
        yield return ("GrossPositionValue", Money(gross));
        yield return ("InitMarginReq", Money(margin));
        yield return ("MaintMarginReq", Money(margin));
        yield return ("AvailableFunds", Money(net - margin));
        yield return ("ExcessLiquidity", Money(net - margin));
        yield return ("BuyingPower", Money((net - margin) * 4));
        yield return ("UnrealizedPnL", Money(Unrealized(second)));
        yield return ("RealizedPnL", Money(Realized));
    }

    /// <summary>The price at which a working order fills now, or null while it rests.</summary>
    public static double? Marketable(PaperOrder order, Book quote)
    {
        var buy = order.Order.Action == "BUY";
        var type = order.Order.OrderType;
        if (type == "TRAIL")
        {
            // The stop follows the last price at the trailing distance (AuxPrice) and never backs off.
            var trailed = buy ? quote.Last + order.Order.AuxPrice : quote.Last - order.Order.AuxPrice;
            var stop = order.Order.TrailStopPrice is > 0 and < double.MaxValue ? order.Order.TrailStopPrice : trailed;
            order.Order.TrailStopPrice = buy ? Math.Min(stop, trailed) : Math.Max(stop, trailed);
            if (buy ? quote.Last < order.Order.TrailStopPrice : quote.Last > order.Order.TrailStopPrice) return null;
            return buy ? quote.Ask : quote.Bid;
        }
        if (type is "STP" or "STP LMT" && !order.Triggered)
        {
            if (buy ? quote.Last < order.Order.AuxPrice : quote.Last > order.Order.AuxPrice) return null;
            order.Triggered = true;
        }
        var price = buy ? quote.Ask : quote.Bid;
        if (type is "LMT" or "STP LMT" && (buy ? price > order.Order.LmtPrice : price < order.Order.LmtPrice)) return null;
        return price;
    }

    public PaperFill Fill(PaperOrder order, double price, DateTimeOffset now)
    {
        // The whole remaining quantity fills at one price; IB may fill an order in several parts.
        var quantity = order.Order.TotalQuantity - order.Filled;
        var listing = order.Listing;
        var signed = order.Order.Action == "BUY" ? quantity : -quantity;
        if (!Positions.TryGetValue(listing.ConId, out var position))
            Positions[listing.ConId] = position = new PaperPosition { Listing = listing };
        double realized = 0;
        if (position.Quantity != 0 && Math.Sign(position.Quantity) != Math.Sign(signed))
        {
            var closed = Math.Min(Math.Abs(position.Quantity), Math.Abs(signed));
            realized = (double)closed * (price - position.AveragePrice) * Math.Sign(position.Quantity) * listing.PointValue;
            var remaining = position.Quantity + signed;
            if (Math.Sign(remaining) != Math.Sign(position.Quantity) && remaining != 0) position.AveragePrice = price;
            position.Quantity = remaining;
            if (remaining == 0) position.AveragePrice = 0;
        }
        else
        {
            var total = position.Quantity + signed;
            position.AveragePrice = (position.AveragePrice * (double)Math.Abs(position.Quantity) + price * (double)Math.Abs(signed)) / (double)Math.Abs(total);
            position.Quantity = total;
        }
        // Flat commissions with no exchange or regulatory fees added, unlike IB's schedules.
        var commission = listing.SecType == "FUT" ? 2.25 * (double)quantity : Math.Max(1, 0.005 * (double)quantity);
        position.Realized += realized;
        var rate = SimulatedMarket.UsdRate(listing, now.ToUnixTimeSeconds());
        Realized += (realized - commission) * rate;
        Cash += ((listing.SecType == "FUT" ? realized : -(double)signed * price) - commission) * rate;
        order.AverageFillPrice = price;
        order.Filled += quantity;
        order.Status = "Filled";
        var execution = new Execution
        {
            OrderId = order.Order.OrderId, ClientId = order.Order.ClientId, PermId = order.Order.PermId,
            ExecId = $"{order.Order.PermId:x8}.{now.ToUnixTimeSeconds():x8}.{++_execSequence:x2}.01",
            Time = now.UtcDateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC",
            AcctNumber = Id, Exchange = listing.PrimaryExch, Side = order.Order.Action == "BUY" ? "BOT" : "SLD",
            Shares = quantity, Price = price, CumQty = order.Filled, AvgPrice = price, OrderRef = order.Order.OrderRef
        };
        var fill = new PaperFill(order, execution, new CommissionAndFeesReport
        {
            ExecId = execution.ExecId, CommissionAndFees = commission, Currency = listing.Currency,
            RealizedPNL = realized == 0 ? double.MaxValue : realized - commission
        });
        Fills.Add(fill);
        return fill;
    }

    /// <summary>Orders that must be cancelled when this one fills: its bracket siblings and OCA group.</summary>
    public IEnumerable<PaperOrder> Linked(PaperOrder order) => Orders.Values.Where(other => other != order && !other.Terminal &&
        (order.Order.ParentId != 0 && other.Order.ParentId == order.Order.ParentId && other.Order.ClientId == order.Order.ClientId ||
         order.Order.OcaGroup.Length > 0 && other.Order.OcaGroup == order.Order.OcaGroup));

    public IEnumerable<PaperOrder> Children(PaperOrder order) => Orders.Values.Where(other =>
        other.Order.ParentId == order.Order.OrderId && other.Order.ClientId == order.Order.ClientId && other != order);

    public PaperOrder? Parent(PaperOrder order) => order.Order.ParentId == 0 ? null
        : Orders.GetValueOrDefault((order.Order.ClientId, order.Order.ParentId));
}
