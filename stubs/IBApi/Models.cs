// Stand-in for the official Interactive Brokers API client library (IBApi), which no package
// registry serves. It holds only the members this product calls and talks to the stand-in gateway
// (stubs/IbGateway) over line-delimited JSON, not over the IB wire protocol.
namespace IBApi;

public class TagValue
{
    public TagValue() { }
    public TagValue(string tag, string value) { Tag = tag; Value = value; }
    public string Tag { get; set; } = "";
    public string Value { get; set; } = "";
}

/// <summary>
/// Text properties here start as empty strings, while the official Contract and ContractDetails
/// leave them null. A null check written for the library never holds against this stub.
/// </summary>
public class Contract
{
    public int ConId { get; set; }
    public string Symbol { get; set; } = "";
    public string SecType { get; set; } = "";
    public string LastTradeDateOrContractMonth { get; set; } = "";
    public string Multiplier { get; set; } = "";
    public string Exchange { get; set; } = "";
    public string PrimaryExch { get; set; } = "";
    public string Currency { get; set; } = "";
    public string LocalSymbol { get; set; } = "";
    public string TradingClass { get; set; } = "";
    public bool IncludeExpired { get; set; }
    public string SecIdType { get; set; } = "";
    public string SecId { get; set; } = "";
}

public class ContractDetails
{
    public Contract Contract { get; set; } = new();
    public string MarketName { get; set; } = "";
    public double MinTick { get; set; }
    public string LongName { get; set; } = "";
    public string ContractMonth { get; set; } = "";
    public string TimeZoneId { get; set; } = "";
    public string TradingHours { get; set; } = "";
    public string LiquidHours { get; set; } = "";
    public string ValidExchanges { get; set; } = "";
    public string OrderTypes { get; set; } = "";
}

public class ContractDescription
{
    public Contract Contract { get; set; } = new();
    public string[] DerivativeSecTypes { get; set; } = [];
}

/// <summary>Base of the conditions an order may carry.</summary>
public abstract class ContractCondition
{
    /// <summary>
    /// The official ContractCondition derives from OperatorCondition, so it also carries a
    /// comparison direction and value. This one has no base and carries neither.
    /// </summary>
    public int ConId { get; set; }
    public string Exchange { get; set; } = "";
    /// <summary>Formats a condition's contract for display from its id and exchange.</summary>
    public Func<int, string, string> ContractResolver { get; set; } = (id, exchange) => id + "(" + exchange + ")";
}

public class Order
{
    public int OrderId { get; set; }
    public int ClientId { get; set; }
    public long PermId { get; set; }
    public int ParentId { get; set; }
    public string Action { get; set; } = "";
    public decimal TotalQuantity { get; set; }
    public string OrderType { get; set; } = "";
    /// <summary>double.MaxValue marks an unset price, as in the official API.</summary>
    public double LmtPrice { get; set; } = double.MaxValue;
    public double AuxPrice { get; set; } = double.MaxValue;
    /// <summary>The stop a TRAIL order starts from (its trailing amount is AuxPrice).</summary>
    public double TrailStopPrice { get; set; } = double.MaxValue;
    public double TrailingPercent { get; set; } = double.MaxValue;
    public string Tif { get; set; } = "";
    public string GoodTillDate { get; set; } = "";
    public string OcaGroup { get; set; } = "";
    public int OcaType { get; set; }
    public string OrderRef { get; set; } = "";
    public bool Transmit { get; set; } = true;
    public string Account { get; set; } = "";
    public bool OutsideRth { get; set; }
}

public class OrderState
{
    public string Status { get; set; } = "";
    public string WarningText { get; set; } = "";
    public string RejectReason { get; set; } = "";
}

public class OrderCancel
{
    public string ManualOrderCancelTime { get; set; } = "";
}

public class Execution
{
    public int OrderId { get; set; }
    public int ClientId { get; set; }
    public string ExecId { get; set; } = "";
    public string Time { get; set; } = "";
    public string AcctNumber { get; set; } = "";
    public string Exchange { get; set; } = "";
    public string Side { get; set; } = "";
    public decimal Shares { get; set; }
    public double Price { get; set; }
    public long PermId { get; set; }
    public decimal CumQty { get; set; }
    public double AvgPrice { get; set; }
    public string OrderRef { get; set; } = "";
}

public class ExecutionFilter
{
    public int ClientId { get; set; }
    public string AcctCode { get; set; } = "";
    public string Time { get; set; } = "";
    public string Symbol { get; set; } = "";
}

public class CommissionAndFeesReport
{
    public string ExecId { get; set; } = "";
    public double CommissionAndFees { get; set; }
    public string Currency { get; set; } = "";
    public double RealizedPNL { get; set; } = double.MaxValue;
}

public class Bar
{
    public Bar() { }
    public Bar(string time, double open, double high, double low, double close, decimal volume, int count, decimal wap)
    {
        Time = time; Open = open; High = high; Low = low; Close = close; Volume = volume; Count = count; WAP = wap;
    }
    public string Time { get; set; } = "";
    public double Open { get; set; }
    public double High { get; set; }
    public double Low { get; set; }
    public double Close { get; set; }
    public decimal Volume { get; set; }
    public int Count { get; set; }
    public decimal WAP { get; set; }
}

public class TickAttrib
{
    public bool CanAutoExecute { get; set; }
    public bool PastLimit { get; set; }
    public bool PreOpen { get; set; }
}

public class TickAttribLast
{
    public bool PastLimit { get; set; }
    public bool Unreported { get; set; }
}

public class TickAttribBidAsk
{
    public bool BidPastLow { get; set; }
    public bool AskPastHigh { get; set; }
}

public class HistoricalTickBidAsk
{
    public long Time { get; set; }
    public TickAttribBidAsk TickAttribBidAsk { get; set; } = new();
    public double PriceBid { get; set; }
    public double PriceAsk { get; set; }
    public decimal SizeBid { get; set; }
    public decimal SizeAsk { get; set; }
}

public class HistoricalTickLast
{
    public long Time { get; set; }
    public TickAttribLast TickAttribLast { get; set; } = new();
    public double Price { get; set; }
    public decimal Size { get; set; }
    public string Exchange { get; set; } = "";
    public string SpecialConditions { get; set; } = "";
}

public class HistoricalTick
{
    public long Time { get; set; }
    public double Price { get; set; }
    public decimal Size { get; set; }
}

public class HistoricalSession
{
    public HistoricalSession() { }
    public HistoricalSession(string startDateTime, string endDateTime, string refDate)
    {
        StartDateTime = startDateTime; EndDateTime = endDateTime; RefDate = refDate;
    }
    public string StartDateTime { get; set; } = "";
    public string EndDateTime { get; set; } = "";
    public string RefDate { get; set; } = "";
}
