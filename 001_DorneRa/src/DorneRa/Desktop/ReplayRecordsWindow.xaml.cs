/*
 * Supporting types and seek logic for a window that lists replay recordings and shows
 * per-instrument statistics. Recording, session-date and search-result records turn domain objects
 * into localized label and summary text for selection lists. Each instrument row is an observable
 * object that can be filled either from coverage-analysis progress or from live runtime state.
 * Seeking turns the slider's 0–100 value into a timestamp inside the loaded archive, then hands
 * that timestamp to the replay session.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text.Json;
using System.Threading.Channels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Domain;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using TALRIVO.Commercial;
using Notifications = global::Avalonia.Controls.Notifications;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Updater;
using Avalonia.Controls.Primitives;
using Avalonia.LogicalTree;
using System.IO.Compression;
using System.Threading.Tasks;

namespace DorneRa.Desktop;

public partial class ReplayRecordsWindow : Window
{
    /// <summary>
    /// A choice comes either from a local archive or from a cloud recording. A non-null Cloud
    /// switches both Label and Summary to the cloud wording.
    /// </summary>
    private sealed record RecordingChoice(
        ReplayArchiveDescriptor Descriptor,
        string RootDirectory,
        CloudMarketRecording? Cloud = null,
        string? CloudLabel = null)
    {
        public string Path => Descriptor.Path;
        /// <summary>
        /// For a local archive, one market date gives a long date, several give the first date, the
        /// last date and the count, and none fall back to the date of StartUtc.
        /// </summary>
        public string Label => Cloud is null
            ? Descriptor.MarketDates.Count switch
            {
                1 => Descriptor.MarketDates[0].ToString(Loc.Text("Replay_dddd_d_MMMM_yyyy_2c349e9"), LocalizationService.Current.Culture),
                > 1 => Loc.Format("Replay_0_dd_MM_yyyy_1_dd_MM_yyyy_2_seances_33ac508", Descriptor.MarketDates[0], Descriptor.MarketDates[^1], Descriptor.MarketDates.Count),
                _ => Loc.Format("Replay_0_date_de_reception_00d8085", Descriptor.StartUtc.ToString(Loc.Text("Replay_dddd_d_MMMM_yyyy_2c349e9"), LocalizationService.Current.Culture))
            }
            : $"{Cloud.Date:dd/MM/yyyy} · {CloudLabel}";
        /// <summary>
        /// A "~" prefix marks preview archives, and the path is shown relative to RootDirectory. In
        /// the cloud form, Origin "COLLECTOR" picks one source label and any other origin picks the
        /// other. SourceId needs at least 8 characters, or the slice throws.
        /// </summary>
        public string Summary => Cloud is null ? Loc.Format("Replay_0_1_N0_events_2_HH_mm_ss_3_HH_mm_ss_UTC_4_33173ce", TALRIVO.Persistence.ReplayPreviewArchive.IsPreview(Descriptor) ? "~" : "", Descriptor.EventCount,
            Descriptor.StartUtc, Descriptor.EndUtc, System.IO.Path.GetRelativePath(RootDirectory, Descriptor.Path))
            : Loc.Format("Replay_0_events_1_source_2_57d0d0b", Cloud.EventCount,
                Cloud.Origin == "COLLECTOR" ? Loc.Text("Replay_Collector_bars_ee8719a") : Loc.Text("Replay_Desktop_market_data_b0d80c1"),
                Cloud.SourceId[..8]);
    }

    private sealed record SessionDateChoice(DateOnly Date)
    {
        public string Label => Date.ToString(Loc.Text("Replay_dddd_d_MMMM_yyyy_2c349e9"), LocalizationService.Current.Culture);
        /// <summary>
        /// Returning Label lets controls that display the object directly show the formatted date.
        /// </summary>
        public override string ToString() => Label;
    }

    private sealed record ManualSearchResult(ResolvedInstrument Instrument)
    {
        public string Label => $"{Instrument.DisplaySymbol} · {Instrument.SecurityType} · {Instrument.MarketCode} {Instrument.Currency}";
        /// <summary>
        /// When LongName is blank, the summary falls back to the symbol, conId and contract month.
        /// </summary>
        public string Summary => string.IsNullOrWhiteSpace(Instrument.LongName)
            ? Loc.Format("Replay_0_conId_1_2_3695d77", Instrument.Symbol, Instrument.ConId, Instrument.LastTradeDateOrContractMonth)
            : $"{Instrument.LongName} · {Instrument.LastTradeDateOrContractMonth}";
    }
    /// <summary>
    /// Key is fixed at construction. The other properties have private setters that go through
    /// SetProperty, so only the two update methods change them and each change raises a
    /// notification.
    /// </summary>
    private sealed class InstrumentRow : ObservableObject
    {
        private string _label = "";
        private string _trades = "";
        private string _low = "";
        private string _high = "";
        private string _status = "";
        public InstrumentRow(string key) => Key = key;
        public string Key { get; }
        public string Label { get => _label; private set => SetProperty(ref _label, value); }
        public string Trades { get => _trades; private set => SetProperty(ref _trades, value); }
        public string Low { get => _low; private set => SetProperty(ref _low, value); }
        public string High { get => _high; private set => SetProperty(ref _high, value); }
        public string Status { get => _status; private set => SetProperty(ref _status, value); }
        public void UpdateAnalysis(ReplayCoverageAnalyzer.InstrumentProgress progress, string status)
        {
            Label = progress.DisplaySymbol;
            Trades = progress.Trades.ToString("N0", CultureInfo.CurrentCulture);
            // A missing low or high is shown as "—". Analysis values always use two decimals,
            // unlike the instrument-specific precision in Update.
            Low = progress.Low?.ToString("N2", CultureInfo.CurrentCulture) ?? "—";
            High = progress.High?.ToString("N2", CultureInfo.CurrentCulture) ?? "—";
            Status = status;
        }

        public void Update(InstrumentRuntimeState state, ReplayInstrumentCoverage? coverage)
        {
            Label = state.Instrument.DisplaySymbol;
            Trades = coverage?.TradePrints.ToString("N0", CultureInfo.CurrentCulture) ?? "—";
            // Low and high use the instrument's resolved price precision rather than a fixed
            // format.
            var precision = DeskPriceFormat.Resolve(state).Format;
            Low = precision.Format(state.Quote?.SessionLow, "—");
            High = precision.Format(state.Quote?.SessionHigh, "—");
            // A coverage status label takes priority. Without one, the status is "stale" or the
            // lowercased quote state.
            Status = coverage?.StatusLabel
                ?? (state.IsStale ? "stale" : state.QuoteStatus.State.ToString().ToLowerInvariant());
        }
    }

    private async Task SeekFromSliderAsync(CancellationToken cancellationToken)
    {
        // Seeking needs a loaded archive and an end time, taken from the verified recording's end
        // if there is one, otherwise from the session's playback end; without both, nothing
        // happens.
        if (_session.Archive is { } archive && (_verifiedRecording?.EndUtc ?? _session.PlaybackEndUtc) is { } recordingEnd)
        {
            var position = Math.Clamp(SeekSlider.Value / 100d, 0d, 1d);
            // With a start of 10:00, an end of 12:00 and the slider at 25, position is 0.25 and
            // the target is 10:30.
            var target = archive.StartUtc + TimeSpan.FromTicks((long)((recordingEnd - archive.StartUtc).Ticks * position));
            // The seek runs on the thread pool, keeping the UI thread free. If the seek throws or
            // is cancelled, the pending ratio below is not cleared.
            await Task.Run(() => _session.SeekAsync(target, cancellationToken), cancellationToken);
            _pendingSeekRatio = null;
        }
    }
}
