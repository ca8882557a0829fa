// Stand-in for the official IB API client library: the callback interface and its no-op base,
// with only the callbacks this product handles.
namespace IBApi;

public interface EWrapper
{
    void error(int id, long errorTime, int errorCode, string errorMsg, string advancedOrderRejectJson);
    void connectAck();
    void connectionClosed();
    void nextValidId(int orderId);
    void managedAccounts(string accountsList);
    void currentTime(long time);
    void contractDetails(int reqId, ContractDetails contractDetails);
    void contractDetailsEnd(int reqId);
    void symbolSamples(int reqId, ContractDescription[] contractDescriptions);
    void tickPrice(int tickerId, int field, double price, TickAttrib attribs);
    void tickSize(int tickerId, int field, decimal size);
    void tickString(int tickerId, int field, string value);
    void tickGeneric(int tickerId, int field, double value);
    void updateMktDepth(int tickerId, int position, int operation, int side, double price, decimal size);
    void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, decimal size, bool isSmartDepth);
    void tickByTickAllLast(int reqId, int tickType, long time, double price, decimal size, TickAttribLast tickAttribLast, string exchange, string specialConditions);
    void realtimeBar(int reqId, long date, double open, double high, double low, double close, decimal volume, decimal WAP, int count);
    void historicalData(int reqId, Bar bar);
    void historicalDataEnd(int reqId, string start, string end);
    void historicalSchedule(int reqId, string startDateTime, string endDateTime, string timeZone, HistoricalSession[] sessions);
    void historicalTicks(int reqId, HistoricalTick[] ticks, bool done);
    void historicalTicksBidAsk(int reqId, HistoricalTickBidAsk[] ticks, bool done);
    void historicalTicksLast(int reqId, HistoricalTickLast[] ticks, bool done);
    void updateAccountValue(string key, string value, string currency, string accountName);
    void updatePortfolio(Contract contract, decimal position, double marketPrice, double marketValue, double averageCost, double unrealizedPNL, double realizedPNL, string accountName);
    void updateAccountTime(string timestamp);
    void accountDownloadEnd(string account);
    void position(string account, Contract contract, decimal pos, double avgCost);
    void positionEnd();
    void pnl(int reqId, double dailyPnL, double unrealizedPnL, double realizedPnL);
    void openOrder(int orderId, Contract contract, Order order, OrderState orderState);
    void openOrderEnd();
    void completedOrder(Contract contract, Order order, OrderState orderState);
    void completedOrdersEnd();
    void orderStatus(int orderId, string status, decimal filled, decimal remaining, double avgFillPrice, long permId, int parentId, double lastFillPrice, int clientId, string whyHeld, double mktCapPrice);
    void execDetails(int reqId, Contract contract, Execution execution);
    void execDetailsEnd(int reqId);
    void commissionAndFeesReport(CommissionAndFeesReport commissionAndFeesReport);
}

public class DefaultEWrapper : EWrapper
{
    public virtual void error(int id, long errorTime, int errorCode, string errorMsg, string advancedOrderRejectJson) { }
    public virtual void connectAck() { }
    public virtual void connectionClosed() { }
    public virtual void nextValidId(int orderId) { }
    public virtual void managedAccounts(string accountsList) { }
    public virtual void currentTime(long time) { }
    public virtual void contractDetails(int reqId, ContractDetails contractDetails) { }
    public virtual void contractDetailsEnd(int reqId) { }
    public virtual void symbolSamples(int reqId, ContractDescription[] contractDescriptions) { }
    public virtual void tickPrice(int tickerId, int field, double price, TickAttrib attribs) { }
    public virtual void tickSize(int tickerId, int field, decimal size) { }
    public virtual void tickString(int tickerId, int field, string value) { }
    public virtual void tickGeneric(int tickerId, int field, double value) { }
    public virtual void updateMktDepth(int tickerId, int position, int operation, int side, double price, decimal size) { }
    public virtual void updateMktDepthL2(int tickerId, int position, string marketMaker, int operation, int side, double price, decimal size, bool isSmartDepth) { }
    public virtual void tickByTickAllLast(int reqId, int tickType, long time, double price, decimal size, TickAttribLast tickAttribLast, string exchange, string specialConditions) { }
    public virtual void realtimeBar(int reqId, long date, double open, double high, double low, double close, decimal volume, decimal WAP, int count) { }
    public virtual void historicalData(int reqId, Bar bar) { }
    public virtual void historicalDataEnd(int reqId, string start, string end) { }
    public virtual void historicalSchedule(int reqId, string startDateTime, string endDateTime, string timeZone, HistoricalSession[] sessions) { }
    public virtual void historicalTicks(int reqId, HistoricalTick[] ticks, bool done) { }
    public virtual void historicalTicksBidAsk(int reqId, HistoricalTickBidAsk[] ticks, bool done) { }
    public virtual void historicalTicksLast(int reqId, HistoricalTickLast[] ticks, bool done) { }
    public virtual void updateAccountValue(string key, string value, string currency, string accountName) { }
    public virtual void updatePortfolio(Contract contract, decimal position, double marketPrice, double marketValue, double averageCost, double unrealizedPNL, double realizedPNL, string accountName) { }
    public virtual void updateAccountTime(string timestamp) { }
    public virtual void accountDownloadEnd(string account) { }
    public virtual void position(string account, Contract contract, decimal pos, double avgCost) { }
    public virtual void positionEnd() { }
    public virtual void pnl(int reqId, double dailyPnL, double unrealizedPnL, double realizedPnL) { }
    public virtual void openOrder(int orderId, Contract contract, Order order, OrderState orderState) { }
    public virtual void openOrderEnd() { }
    public virtual void completedOrder(Contract contract, Order order, OrderState orderState) { }
    public virtual void completedOrdersEnd() { }
    public virtual void orderStatus(int orderId, string status, decimal filled, decimal remaining, double avgFillPrice, long permId, int parentId, double lastFillPrice, int clientId, string whyHeld, double mktCapPrice) { }
    public virtual void execDetails(int reqId, Contract contract, Execution execution) { }
    public virtual void execDetailsEnd(int reqId) { }
    public virtual void commissionAndFeesReport(CommissionAndFeesReport commissionAndFeesReport) { }
}
