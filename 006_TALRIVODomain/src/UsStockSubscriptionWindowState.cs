namespace TALRIVO.Domain;

/// <summary>satisfaction: only exact Open is open</summary>
public enum UsStockSubscriptionWindowState { NotApplicable, Unknown, Open, Closed, Extended, OffHours }
