// Stand-in for the game server: see GameServer.
using Mmo.Server;

var port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("EMBERFALL_PORT") ?? "7777");
await using var server = new GameServer(port);
server.Start();
Console.WriteLine($"Stand-in game server on 127.0.0.1:{server.Port}. Ctrl+C stops it.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.TrySetResult();
};
await stop.Task;
