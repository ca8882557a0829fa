/*
 * Turns an instrument's runtime state into the order-book panel's properties: visibility, the
 * empty-state text and up to five merged bid/ask rows. The last snapshot, readability flag and
 * price format are cached so that repeated calls with unchanged inputs leave DepthRows alone. The
 * file also declares the chart render mode property.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
	private void ApplyDepthPresentation(InstrumentRuntimeState state)
	{
		// The panel shows only when depth is enabled, and when the feed is neither Unsupported nor
		// Pending or the error code is 2152.
		var depthReadable = state.Preferences.Feeds.DepthEnabled &&
			(state.DepthStatus.ErrorCode == 2152 ||
			state.DepthStatus.State is not InstrumentFeedStateKind.Unsupported and not InstrumentFeedStateKind.Pending);

		DepthPanelVisible = depthReadable;

		var wasReadable = DepthPanelVisible && state.IsSubscribed
			&& state.DepthStatus.State is InstrumentFeedStateKind.Live
				or InstrumentFeedStateKind.Frozen
				or InstrumentFeedStateKind.Delayed
				or InstrumentFeedStateKind.DelayedFrozen;

		var snapshot = state.MarketDepth;
		DepthEmptyText = !state.IsSubscribed
			? "Order book inactive"
			: snapshot?.IsReset == true
				? "Rebuilding order book…"
				: "Waiting for order book…";

		var format = DepthPriceFormat;
		// The snapshot is compared by reference, so only a new snapshot object, a readability
		// change or a format change rebuilds the rows.
		if (ReferenceEquals(snapshot, _lastDepthSnapshot)
			&& wasReadable == _depthWasReadable
			&& _lastDepthFormat is DeskPriceFormat lastFormat
			&& format == lastFormat)
		{
			return;
		}

		_lastDepthSnapshot = snapshot;
		_depthWasReadable = wasReadable;
		_lastDepthFormat = format;

		if (!wasReadable || snapshot is null || snapshot.IsReset)
		{
			DepthRows = Array.Empty<OrderBookLevelViewModel>();
			return;
		}

		// Levels sharing a price merge with their sizes summed, so bids of 3 and 2 at 10 become
		// one row of 5. Prices of zero or below are dropped.
		var bids = snapshot.Levels
			.Where(row => row.BidPrice > 0)
			.GroupBy(row => row.BidPrice)
			.Select(group => (Price: group.Key, Size: group.Sum(row => row.BidSize)))
			.OrderByDescending(level => level.Price)
			.Take(5)
			.ToArray();
		var asks = snapshot.Levels
			.Where(row => row.AskPrice > 0)
			.GroupBy(row => row.AskPrice)
			.Select(group => (Price: group.Key, Size: group.Sum(row => row.AskSize)))
			.OrderBy(level => level.Price)
			.Take(5)
			.ToArray();
		// A short side is padded with dashes, so 5 bids and 3 asks give 5 rows, with ask cells 4
		// and 5 showing "—".
		var rowCount = Math.Max(bids.Length, asks.Length);
		DepthRows = Enumerable.Range(0, rowCount)
			.Select(index => new OrderBookLevelViewModel(
				index < bids.Length ? FormatWholeNumber(bids[index].Size) : "—",
				index < bids.Length ? format.Format(bids[index].Price, "-") : "—",
				index < asks.Length ? format.Format(asks[index].Price, "-") : "—",
				index < asks.Length ? FormatWholeNumber(asks[index].Size) : "—",
				index < bids.Length ? Math.Max(0m, bids[index].Size) : 0m,
				index < asks.Length ? Math.Max(0m, asks[index].Size) : 0m))
			.ToArray();
	}

	/// <summary>
	/// Defaults to Line, and each change also raises a change notice for CanSelectChartBarInterval.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanSelectChartBarInterval))]
	private QuoteChartRenderMode chartRenderMode = QuoteChartRenderMode.Line;
}
