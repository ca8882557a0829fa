/*
 * Immutable record that pairs a list of instrument runtime states with a UTC position, plus an
 * optional revision, source and playback state.
 */
#nullable enable

using System;
using System.Collections.Generic;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

/// <summary>
/// Record equality compares Instruments by list reference, so two frames holding separate lists
/// with equal contents are not equal.
/// </summary>
public sealed record HeatMapFrame(
    IReadOnlyList<InstrumentRuntimeState> Instruments,
    DateTimeOffset                        PositionUtc,
    long                                  Revision  = 0,
    object?                               Source    = null,
    ReplayPlaybackState?                  PlaybackState = null);
