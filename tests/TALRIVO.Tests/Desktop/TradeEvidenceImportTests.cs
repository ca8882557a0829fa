using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Desktop;

public sealed class TradeEvidenceImportTests
{
    /// <summary>The trade-evidence origin: a plain static file server (python3 -m http.server) on loopback over a folder of trade records.</summary>
    private static (Process Server, Uri Origin) ServeFolder(string folder)
    {
        // Port 0 lets the OS choose a free port. -u unbuffers Python's output so the startup line
        // arrives at once.
        var server = Process.Start(new ProcessStartInfo("python3", ["-u", "-m", "http.server", "0", "--bind", "127.0.0.1", "--directory", folder])
        {
            RedirectStandardOutput = true, RedirectStandardError = true,
        })!;
        // http.server's first output line names the bound port, as in "... port N (...)". The port
        // is cut from the text after " port ".
        var line = server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The file server did not start.");
        var port = line.Split(" port ")[1].Split(' ')[0];
        return (server, new Uri($"http://127.0.0.1:{port}/"));
    }

    /// <summary>
    /// Other operations: an evidence file whose two entries name prints the workspace observed from
    /// the gateway stand-in's tape, published on the evidence origin, is imported as the window
    /// imports it (through the workspace); an entry whose size differs from the print is refused.
    /// </summary>
    [AvaloniaFact]
    public async Task EvidenceForObservedPrintsIsImportedAndAMismatchedSizeRefused()
    {
        var published = Directory.CreateTempSubdirectory("talrivo-evidence-").FullName;
        var (files, origin) = ServeFolder(published);
        // The variable is process-wide. The finally block clears it and kills the server even when
        // an assertion fails.
        Environment.SetEnvironmentVariable("TALRIVO_TRADE_EVIDENCE_ORIGIN", origin.ToString());
        try
        {
            using var workspace = await GatewayWorkspace.OpenAsync("AAPL");
            var viewModel = workspace.ViewModel;
            InstrumentRuntimeState State() => workspace.Card("AAPL").LatestState;
            IEnumerable<TradePrint> Observed() => State().Tape.Concat(State().OtherOperations)
                .Where(print => TradePricePolicy.OriginalIdentity(print).Length > 0 && print.QualificationEvidence is null);
            await GatewayWorkspace.Until(() => Observed().Count() >= 2);
            var prints = Observed().Take(2).ToArray();

            TradeEvidenceImport Publish(TradePrint print, string tradeId, decimal size)
            {
                // The digest is taken over the exact bytes written to disk, so it matches what the
                // server returns.
                var record = JsonSerializer.SerializeToUtf8Bytes(new
                {
                    tradeId, venue = "EDGX", price = print.Price, size, executedAtUtc = print.TimestampUtc,
                    publisher = "Cboe", tradingSystem = "EDGX", flags = Array.Empty<string>(),
                });
                File.WriteAllBytes(Path.Combine(published, tradeId + ".json"), record);
                return new TradeEvidenceImport
                {
                    Observation = TradePricePolicy.OriginalIdentity(print), SourceUrl = $"/{tradeId}.json",
                    ProviderTradeId = tradeId, Sha256 = Convert.ToHexStringLower(SHA256.HashData(record)),
                };
            }

            // The list goes through JSON and back, as when the window reads an evidence file.
            var evidenceFile = JsonSerializer.Serialize(new[] { Publish(prints[0], "T-1", prints[0].Size), Publish(prints[1], "T-2", prints[1].Size) });
            await viewModel.ImportTradeEvidenceAsync(JsonSerializer.Deserialize<TradeEvidenceImport[]>(evidenceFile)!);

            IEnumerable<string> Qualified() => State().Tape.Concat(State().OtherOperations).Select(print => print.QualificationEvidence?.ProviderTradeId ?? "").Where(id => id.Length > 0);
            await GatewayWorkspace.Until(() => Qualified().Count() == 2);
            Assert.Equal(["T-1", "T-2"], Qualified().Order());

            // The two qualified prints have left Observed, so this waits for another unqualified
            // print.
            await GatewayWorkspace.Until(() => Observed().Any());
            var other = Observed().First();
            // The size is one unit more than the print's, which must make the import throw.
            var wrongSize = Publish(other, "T-3", other.Size + 1);
            await Assert.ThrowsAsync<InvalidDataException>(() => viewModel.ImportTradeEvidenceAsync([wrongSize]));
            // Pending UI work is drained, so any update left by the refused import would show
            // before the check.
            Dispatcher.UIThread.RunJobs();
            Assert.DoesNotContain("T-3", Qualified());
        }
        finally
        {
            Environment.SetEnvironmentVariable("TALRIVO_TRADE_EVIDENCE_ORIGIN", null);
            files.Kill();
        }
    }
}
