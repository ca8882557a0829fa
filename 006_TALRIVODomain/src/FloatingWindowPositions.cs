/*
 * Reads and writes the screen origins of three floating windows stored in a layout document. Read
 * turns each window's stored origin into a named position, and Set writes one named position back
 * by returning a new document with that window's sub-record replaced.
 */
using System;
using System.Collections.Generic;

namespace TALRIVO.Domain;

/// <summary>One desk-owned floating window origin. Exactly these three moveable
/// surfaces participate: Clock, Dashboard, and compact WeekView.</summary>
public sealed record FloatingWindowPosition(
    string Window, int X, int Y);

public static class FloatingWindowPositions
{
    public static IReadOnlyList<FloatingWindowPosition> Read(
        WindowLayoutDocument window)
    {
        var positions = new List<FloatingWindowPosition>();
        // Entries come out in this fixed order: Clock, Dashboard, WeekView.
        Add("Clock", window.FloatingClock.X, window.FloatingClock.Y);
        Add("Dashboard", window.FloatingDashboard.X, window.FloatingDashboard.Y);
        Add("WeekView", window.FloatingWeekView.X, window.FloatingWeekView.Y);
        return positions;

        void Add(string name, int? x, int? y)
        {
            // A window missing either coordinate is skipped, so Read returns zero to three
            // entries.
            if (x is null || y is null) return;
            // The bounds are inclusive: 1000000 passes, while 1000001 throws and aborts the whole
            // Read.
            if (x is < -1000000 or > 1000000 || y is < -1000000 or > 1000000)
                throw new ArgumentException(name + " position exceeds -1000000–1000000.");
            positions.Add(new FloatingWindowPosition(name, x.Value, y.Value));
        }
    }

    public static WindowLayoutDocument Set(
        WindowLayoutDocument window, FloatingWindowPosition position)
    {
        // Window names match case-sensitively, so "clock" throws. Unlike Read, Set applies no
        // range check to the coordinates.
        return position.Window switch
        {
            "Clock" => window with { FloatingClock = window.FloatingClock with {
                X = position.X, Y = position.Y } },
            "Dashboard" => window with { FloatingDashboard = window.FloatingDashboard with {
                X = position.X, Y = position.Y } },
            "WeekView" => window with { FloatingWeekView = window.FloatingWeekView with {
                X = position.X, Y = position.Y } },
            _ => throw new ArgumentException("Unknown floating window.")
        };
    }
}
