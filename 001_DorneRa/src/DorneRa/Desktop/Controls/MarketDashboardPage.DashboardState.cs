/*
 * Defines the record that bundles a dashboard template with version fields and an optional layout
 * and snapshot.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Configuration and Result are nullable, so an export may carry neither, one or both.
/// </summary>
public sealed record MarketDashboardExport(
    int SchemaVersion,
    string ProductVersion,
    string Template,
    DashboardLayoutDocument? Configuration,
    MarketDashboardSnapshot? Result
);
