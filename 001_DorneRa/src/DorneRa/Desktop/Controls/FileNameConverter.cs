using System;
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;

namespace DorneRa.Desktop.Controls;

/// <summary>
/// Shows only the file name of a sound path (InstrumentAudioSettingsView's path labels); the full
/// path stays in the tooltip.
/// </summary>
public sealed class FileNameConverter : IValueConverter
{
    public static FileNameConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string path ? Path.GetFileName(path) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
