// Stand-in for the product's cloud API: the program that runs it. It prints the origin, a bearer
// token for each installation (--installation GUID, repeatable; one new id when none is given) and
// the path of its certificate (PEM), which a client process trusts through SSL_CERT_FILE.
// Usage: dotnet run --project stubs/CloudApi -- --port N [--data FOLDER] [--installation GUID]...
using CloudApi;

int port = 0;
string? folder = null;
var installations = new List<Guid>();
for (var i = 0; i < args.Length - 1; i += 2)
{
    var ok = args[i] == "--port" ? int.TryParse(args[i + 1], out port)
        : args[i] == "--data" ? (folder = args[i + 1]) is not null
        : args[i] == "--installation" && Guid.TryParse(args[i + 1], out var id);
    if (ok && args[i] == "--installation") installations.Add(Guid.Parse(args[i + 1]));
    if (!ok)
    {
        Console.Error.WriteLine("Usage: CloudApi --port N [--data FOLDER] [--installation GUID]...");
        return 2;
    }
}
await using var server = new CloudServer(folder).Start(port);
var certificate = Path.Combine(Path.GetTempPath(), $"talrivo-cloud-api-{server.Port}.pem");
File.WriteAllText(certificate, server.Certificate.ExportCertificatePem());
Console.WriteLine($"Cloud API stand-in listening on {server.Origin} (data: {folder ?? "in memory"}).");
Console.WriteLine($"Certificate: {certificate} (a client process trusts it with SSL_CERT_FILE={certificate}).");
foreach (var id in installations.Count == 0 ? [Guid.NewGuid()] : installations)
    Console.WriteLine($"Installation {id:D} token {server.IssueToken(id)}");
Console.WriteLine("The licence endpoints always answer 403. Ctrl+C stops it.");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.TrySetResult();
await stopped.Task;
return 0;
