// Stand-in for Interactive Brokers TWS / IB Gateway: the program that runs it.
// Usage: dotnet run --project stubs/IbGateway -- [--port 7496]
using IbGateway;

var port = GatewayServer.DefaultPort;
for (var i = 0; i < args.Length - 1; i++)
    if (args[i] == "--port" && !int.TryParse(args[i + 1], out port))
    {
        Console.Error.WriteLine("Usage: IbGateway [--port N]");
        return 2;
    }
using var server = new GatewayServer();
server.Start(port);
Console.WriteLine($"IB Gateway stand-in listening on 127.0.0.1:{server.Port}, paper account {PaperAccount.Id}. Ctrl+C stops it.");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.TrySetResult();
await stopped.Task;
return 0;
