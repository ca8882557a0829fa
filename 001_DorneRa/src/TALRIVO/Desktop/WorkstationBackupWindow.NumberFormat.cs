/*
 * Renders an optional number as invariant-culture text, or "automatic" for the main value and
 * "keep" otherwise when it is absent.
 */
using System.Globalization;
using Avalonia.Controls;

namespace TALRIVO.Desktop;

public partial class WorkstationBackupWindow : Window
{
    private static string FormatOptionalNumber(double? value, bool isMain)
    {
        // At most two decimals and no trailing zeros, so 3.456 gives "3.46" and 2.0 gives "2".
        var text = value?.ToString("0.##", CultureInfo.InvariantCulture);
        if (text == null)
        {
            if (!isMain)
            {
                return "keep";
            }

            text = "automatic";
        }

        return text;
    }
}
