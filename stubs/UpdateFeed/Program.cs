// Stand-in for the product's update server: the program that runs it.
// Usage: dotnet run --project stubs/UpdateFeed -- --releases DIR [--port 8443] [--product Trading|Collector]
//        [--channel stable|beta] [--rid linux-x64] [--update-channel linux]
using UpdateFeed;

var options = new Dictionary<string, string> { ["--port"] = "8443", ["--product"] = "Trading", ["--channel"] = "stable", ["--rid"] = "linux-x64", ["--update-channel"] = "linux" };
for (var i = 0; i < args.Length - 1; i += 2) options[args[i]] = args[i + 1];
if (!options.TryGetValue("--releases", out var releases) || !Directory.Exists(releases) || !int.TryParse(options["--port"], out var port))
{
    Console.Error.WriteLine("Usage: UpdateFeed --releases DIR [--port N] [--product Trading|Collector] [--channel stable|beta] [--rid RID] [--update-channel NAME]");
    return 2;
}
await using var server = new UpdateFeedServer(releases, options["--product"], options["--channel"], options["--rid"], options["--update-channel"]);
await server.StartAsync(port);
var certificatePath = Path.Combine(Path.GetTempPath(), $"update-feed-{server.Origin.Port}.crt");
await File.WriteAllTextAsync(certificatePath, server.Certificate.ExportCertificatePem());
Console.WriteLine($"Update feed stand-in: manifest {server.ManifestUri}");
Console.WriteLine($"Certificate (trust it, e.g. SSL_CERT_FILE): {certificatePath}");
Console.WriteLine($"Public keyring: {server.PublicKeyringJson}");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.TrySetResult();
await stopped.Task;
return 0;
