using System.IO.Compression;
using System.Xml.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Xunit;

namespace TALRIVO.Tests.Desktop;

public sealed class BackupAndLegacyWindowTests
{
    /// <summary>
    /// Opening always yields the given file. Choosing a destination yields null, as a cancelled
    /// dialog would.
    /// </summary>
    private sealed class Picker(string source) : ILegacyExchangeFilePicker
    {
        public Task<string?> ChooseSourceAsync(LegacyExchangeFamily family, CancellationToken token) => Task.FromResult<string?>(source);
        public Task<string?> ChooseDestinationAsync(LegacyExchangeFamily family, CancellationToken token) => Task.FromResult<string?>(null);
    }

    /// <summary>
    /// Polls up to 200 times at 25 ms, running queued UI-thread jobs between checks.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            await Task.Delay(25);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.True(done());
    }

    private static void Click(Window window, string name) =>
        window.FindControl<Button>(name)!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Open a legacy Trades file, review its rows, and import it as a verified library copy.</summary>
    [AvaloniaFact]
    public async Task LegacyFileIsReviewedAndImportedAsVerifiedCopy()
    {
        var root = Directory.CreateTempSubdirectory("talrivo-legacy-").FullName;
        // The content is a GZip stream of the XML, whatever the extension says.
        var source = Path.Combine(root, "Trades.xml.zip");
        var xml = new XElement("Trades",
            new XElement("Row", new XElement("id_trade", "1"), new XElement("symbol", "AIR"), new XElement("quantity", "10")),
            new XElement("Row", new XElement("id_trade", "2"), new XElement("symbol", "MC"), new XElement("quantity", "5")));
        // Nested usings dispose the GZip stream first, writing its trailer before the file closes.
        await using (var file = File.Create(source))
        await using (var zip = new GZipStream(file, CompressionLevel.Optimal))
            xml.Save(zip);
        var window = new LegacyExchangeWindow(root, new Picker(source));
        // The family is set before opening because the picker and reader are asked for that
        // family.
        window.FindControl<ComboBox>("FamilySelector")!.SelectedItem = LegacyExchangeFamily.Trades;

        Click(window, "OpenLegacyButton");
        await Until(() => window.FindControl<Button>("ImportCopyButton")!.IsEnabled);
        // One header row and the two source rows.
        Assert.Equal(3, window.FindControl<Grid>("RowsGrid")!.RowDefinitions.Count);

        Click(window, "ImportCopyButton");
        await Until(() => window.FindControl<ComboBox>("LibrarySelector")!.ItemCount == 1);
        // The import lands under legacy-exchanges in root. Exactly one copy is expected, counting
        // the two data rows without the header.
        var copy = Assert.Single(await new LegacyExchangeLibrary(Path.Combine(root, "legacy-exchanges")).ListAsync());
        Assert.Equal(2, copy.Receipt.Rows);
        // The import button stays disabled once the copy is in the library.
        Assert.False(window.FindControl<Button>("ImportCopyButton")!.IsEnabled);
    }

    /// <summary>
    /// A verified backup opens with its files and the captured workspace as a position source; a
    /// copy whose manifest differs from the recorded hash is refused.
    /// </summary>
    [AvaloniaFact]
    public async Task VerifiedBackupOpensAndChangedCopyIsRefused()
    {
        var root = Directory.CreateTempSubdirectory("talrivo-backup-").FullName;
        // The bundle sits in a sibling folder next to root rather than inside it.
        var bundle = Path.Combine(root + "-copies", "bundle");
        var created = await new WorkstationBundleStore().CreateAsync(root, bundle,
            new WorkspacePreset { Name = "Desk" }, "1.0", AppContext.BaseDirectory);

        var window = new WorkstationBackupWindow();
        // A well-formed 64-character hash that differs from the manifest's must be refused with
        // IOException.
        await Assert.ThrowsAsync<IOException>(() => window.LoadVerifiedDirectoryAsync(bundle, new string('0', 64)));
        await window.LoadVerifiedDirectoryAsync(bundle, created.ManifestSha256);

        Assert.Equal(created.Manifest.Files.Count, window.FindControl<ListBox>("FilesList")!.ItemCount);
        // The captured workspace preset is the only position source.
        Assert.Equal(1, window.FindControl<ComboBox>("PositionSourceInput")!.ItemCount);
        Assert.NotEmpty(window.FindControl<Grid>("PositionReviewGrid")!.Children);
    }
}
