// Stand-in for the game server, which is not part of this project. It does only what the client
// reads: welcomes players, relays moves as snapshots, relays chat and answers pings.
using System.Net;
using System.Net.Sockets;
using Mmo.Shared;
using Mmo.Shared.Protocol;

namespace Mmo.Server;

public sealed class GameServer : IAsyncDisposable
{
    private static readonly string[] Appearances = ["vanguard", "arcanist", "ranger"];

    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();
    private readonly HashSet<Session> _sessions = [];
    private int _lastId;
    private Task _acceptTask = Task.CompletedTask;
    private Task _snapshotTask = Task.CompletedTask;

    /// <summary>Port 0 takes a free port; <see cref="Port"/> tells which.</summary>
    public GameServer(int port) => _listener = new TcpListener(IPAddress.Loopback, port);

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _acceptTask = AcceptLoopAsync();
        _snapshotTask = SnapshotLoopAsync();
    }

    public async ValueTask DisposeAsync()
    {
        _cts.Cancel();
        _listener.Stop();
        // Closing every socket ends each client's stream, as a real server going away does.
        foreach (var session in Sessions()) session.Tcp.Close();
        try { await Task.WhenAll(_acceptTask, _snapshotTask); } catch (OperationCanceledException) { }
    }

    private Session[] Sessions()
    {
        lock (_sessions) return [.. _sessions];
    }

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient tcp;
            try { tcp = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch (Exception) when (_cts.IsCancellationRequested) { return; }
            tcp.NoDelay = true;
            _ = HandleAsync(new Session(tcp));
        }
    }

    private async Task HandleAsync(Session session)
    {
        lock (_sessions) _sessions.Add(session);
        try
        {
            while (await FrameCodec.ReadAsync(session.Stream, _cts.Token) is { } message)
            {
                switch (message)
                {
                    case HelloMessage hello when session.State is null:
                        await JoinAsync(session, hello.Name);
                        break;
                    case MoveMessage move when session.State is { } state:
                        session.State = new PlayerState
                        {
                            Id = state.Id, Name = state.Name, Appearance = state.Appearance,
                            X = move.X, Y = move.Y, Facing = move.Facing, Moving = move.Moving,
                        };
                        break;
                    case ChatMessage chat when session.State is { } state:
                        await BroadcastAsync(new ChatMessage { Text = chat.Text, FromId = state.Id, FromName = state.Name });
                        break;
                    case PingMessage ping:
                        await SendAsync(session, new PongMessage { ClientTime = ping.ClientTime });
                        break;
                }
            }
        }
        catch (Exception)
        {
            // A broken or cut connection ends the same way as a closed one.
        }
        finally
        {
            lock (_sessions) _sessions.Remove(session);
            session.Tcp.Close();
            if (session.State is { } state && !_cts.IsCancellationRequested)
                await BroadcastAsync(new ChatMessage { Text = $"{state.Name} left.", System = true });
        }
    }

    private async Task JoinAsync(Session session, string name)
    {
        var id = Interlocked.Increment(ref _lastId);
        // Spawns on the plaza south of the fountain, clear of buildings and water.
        var spawn = new Vec2(57f + id % 4 * 2f, 40f);
        var state = new PlayerState { Id = id, Name = name, Appearance = Appearances[(id - 1) % Appearances.Length], X = spawn.X, Y = spawn.Y };
        await SendAsync(session, new WelcomeMessage { PlayerId = id, Appearance = state.Appearance, Spawn = spawn });
        session.State = state;
        await BroadcastAsync(new ChatMessage { Text = $"{name} joined.", System = true });
    }

    private async Task SnapshotLoopAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(50));
        try
        {
            while (await timer.WaitForNextTickAsync(_cts.Token))
            {
                var players = Sessions().Select(s => s.State).OfType<PlayerState>().ToList();
                if (players.Count > 0) await BroadcastAsync(new SnapshotMessage { Players = players });
            }
        }
        catch (OperationCanceledException) { }
    }

    private async Task BroadcastAsync(NetMessage message)
    {
        foreach (var session in Sessions())
            if (session.State is not null)
                await SendAsync(session, message);
    }

    private static async Task SendAsync(Session session, NetMessage message)
    {
        await session.WriteLock.WaitAsync();
        try { await FrameCodec.WriteAsync(session.Stream, message, CancellationToken.None); }
        catch (Exception) { } // the session's read loop notices the broken connection
        finally { session.WriteLock.Release(); }
    }

    private sealed class Session(TcpClient tcp)
    {
        public TcpClient Tcp { get; } = tcp;
        public NetworkStream Stream { get; } = tcp.GetStream();
        public SemaphoreSlim WriteLock { get; } = new(1, 1);
        /// <summary>Null until Hello; replaced whole on each move so snapshots read one move.</summary>
        public volatile PlayerState? State;
    }
}
