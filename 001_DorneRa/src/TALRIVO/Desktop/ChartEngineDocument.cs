/*
 * Immutable value pairing a chart engine's HTML text with its base URI.
 */
using System;

namespace TALRIVO.Desktop;

internal readonly record struct ChartEngineDocument(string Html, Uri BaseUri);
