/*
 * Builds a value-equality fingerprint of what a price chart draws: the bar count, a hash over
 * every bar, the interval, the volume flag and the render mode. As a record struct, two signatures
 * are equal only when all five fields match. Comparing two signatures therefore shows whether any
 * of these inputs changed, apart from hash collisions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using System.Runtime.CompilerServices;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{

    private readonly record struct PriceChartRenderSignature(
        int Count,
        int ContentHash,
        TimeSpan Interval,
        bool ShowVolume,
        QuoteChartRenderMode Mode
    )
    {
        public int Count { get; init; } = Count;
        public int ContentHash { get; init; } = ContentHash;
        public TimeSpan Interval { get; init; } = Interval;
        public bool ShowVolume { get; init; } = ShowVolume;
        public QuoteChartRenderMode Mode { get; init; } = Mode;

        public static PriceChartRenderSignature Create(
            IReadOnlyList<RealtimeBarSnapshot> bars,
            TimeSpan interval,
            bool showVolume,
            QuoteChartRenderMode mode)
        {
            // System.HashCode uses a per-process random seed, so ContentHash values differ between
            // runs and should not be stored.
            var hashCode = new HashCode();
            foreach (var bar in bars)
            {
                // Each bar goes in through its own GetHashCode and in list order, so reordered
                // bars usually give a different hash. An empty list still yields a valid hash,
                // with Count 0.
                hashCode.Add(bar);
            }

            return new PriceChartRenderSignature(
                bars.Count,
                hashCode.ToHashCode(),
                interval,
                showVolume,
                mode);
        }
    }
}
