// Stand-in for the product's cloud API: the program that runs it. It prints the origin, a bearer
// token for each installation (--installation GUID, repeatable; one new id when none is given) and
// the path of its certificate (PEM), which a client process trusts through SSL_CERT_FILE.
// Usage: dotnet run --project stubs/CloudApi -- --port N [--data FOLDER] [--installation GUID]...
using CloudApi;

int port = 0;
string? folder = null;
var installations = new List<Guid>();
for (var i = 0; i < args.Length; i += 2)
{
    var value = i + 1 < args.Length ? args[i + 1] : "";
    if (args[i] == "--data" && value.Length > 0) folder = value;
    else if (args[i] == "--installation" && Guid.TryParse(value, out var id)) installations.Add(id);
    else if (args[i] != "--port" || !int.TryParse(value, out port))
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
await server.WaitForShutdownAsync();
return 0;
