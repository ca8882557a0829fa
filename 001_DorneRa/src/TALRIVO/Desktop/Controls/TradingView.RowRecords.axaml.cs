/*
 * Nested records that wrap amendment risk checks and observed orders as string-valued rows for the
 * trading view.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Runtime.CompilerServices;

namespace TALRIVO.Desktop.Controls;

public partial class TradingView : UserControl
{
    private sealed record AmendmentRiskChoice(OrderAmendmentRiskCheck Check)
    {
        /// <summary>
        /// Two-line label: UTC timestamp, symbol, stage and Passed or Refused from Report.Allowed,
        /// then the amendment id alone on the second line.
        /// </summary>
        public string Label => $"{Check.Context.NowUtc:yyyy-MM-dd HH:mm:ss} UTC · {Check.Parent.Plan.Draft.Instrument.DisplaySymbol} · {Check.Stage} · {(Check.Report.Allowed ? "Passed" : "Refused")}\n{Check.AmendmentId}";
    }

    private sealed record OrderRow(ObservedOrder Item)
    {
        /// <summary>
        /// Joins the permanent, client and order ids with colons into one row identity.
        /// </summary>
        public string Key => $"{Item.Order.PermanentId}:{Item.Order.ClientId}:{Item.Order.OrderId}";
        public string Instrument => Item.Order.Instrument.DisplaySymbol;
        public string Side => Item.Order.Side;
        public string Type => Item.Order.OrderType;
        public string Requested => F(Item.Order.Quantity);
        public string Executed => F(Item.ExecutionQuantity);
        /// <summary>
        /// Completed orders keep their own status; open orders prefer the last observed status,
        /// falling back when it or LastStatus is null.
        /// </summary>
        public string Status => Item.Order.Completed ? Item.Order.Status : Item.LastStatus?.Status ?? Item.Order.Status;
        public string Observation => Item.ObservedInCurrentSnapshot ? "Observed" : "Historical / unverified";
    }
}
