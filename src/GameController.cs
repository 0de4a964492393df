/*
 * Drives client game state on the UI thread. ConnectAsync wires GameClient events to handlers that
 * set the local identity, correct the predicted position, keep the remote player table in step
 * with snapshots, and record chat and ping. Tick must be called every frame. It moves the local
 * player from the four direction flags, with map collision, sends a move update every 0.05 s and a
 * ping every 2 s, and advances each remote player's interpolation. Handlers and Tick share fields
 * without locking, which relies on GameClient posting its events to the same thread that calls
 * Tick.
 */
using System.Diagnostics;
using Mmo.Shared;
using Mmo.Shared.Protocol;

namespace Mmo.Client;

public sealed record ChatLine(string From, string Text, bool System, bool Self, DateTime Time);

/// <summary>
/// Connects to the server, owns the predicted local player, interpolates remote
/// players, and exposes chat + status for the UI layer.
/// </summary>
public sealed class GameController
{
    public GameClient? Client;

    public bool Connected => Client?.IsConnected ?? false;

    public GameMap Map { get; } = Mmo.Shared.Maps.Emberfall;
    public int SelfId = -1;
    public string SelfName = "Wanderer";
    public string SelfAppearance = "vanguard";
    public Vec2 SelfPos;
    public float SelfFacing = -MathF.PI / 2f;
    public Vec2 SelfVelocity = Vec2.Zero;
    public bool SelfMoving;
    public float SelfAnimTime;
    public string? SelfBubbleText;
    public double SelfBubbleExpiry;
    public float PingMs;

    public readonly Dictionary<int, RemotePlayer> Players = new();
    public readonly List<ChatLine> Chat = new();

    public event Action? ChatChanged;
    public event Action? Disconnected;
    public event Action<string>? StatusChanged;

    /// <summary>The isometric camera (owned by the controller for viewport access).</summary>
    public Camera Camera { get; set; } = null!;

    public bool Up, Down, Left, Right;
    public bool ChatOpen;

    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private double _lastTick;
    private double _moveSendAccum;
    private double _pingAccum;
    private int _seq;

    public GameController(string name)
    {
        SelfName = string.IsNullOrWhiteSpace(name) ? "Wanderer" : name;
    }

    public async Task ConnectAsync(string host, int port, CancellationToken ct = default)
    {
        Client = new GameClient(host, port, SelfName);
        Client.Welcome += OnWelcome;
        Client.Snapshot += OnSnapshot;
        Client.Chat += OnChat;
        Client.Pong += OnPong;
        Client.Disconnected += reason =>
        {
            Disconnected?.Invoke();
            StatusChanged?.Invoke($"Disconnected: {reason}");
        };
        await Client.ConnectAsync(ct);
        StatusChanged?.Invoke("Connecting...");
    }

    private void OnWelcome(WelcomeMessage w)
    {
        SelfId = w.PlayerId;
        SelfAppearance = w.Appearance;
        SelfPos = w.Spawn;
        SelfFacing = -MathF.PI / 2f;
        StatusChanged?.Invoke($"Connected · {SelfName}");
    }

    private void OnSnapshot(SnapshotMessage s)
    {
        // Any id missing from this snapshot is removed from Players afterwards, so each snapshot
        // is treated as the complete list of visible players.
        var alive = new HashSet<int>();
        foreach (var p in s.Players)
        {
            alive.Add(p.Id);
            if (p.Id == SelfId)
            {
                // Gentle reconciliation: snap when drifted beyond a generous threshold.
                if (Vec2.Distance(SelfPos, new Vec2(p.X, p.Y)) > 2.0f)
                    SelfPos = new Vec2(p.X, p.Y);
                // The local player never enters Players. Its position is overwritten only when the
                // server copy is more than 2 units away: local (10,10) snaps to a server position
                // of (10,12.5), but keeps its prediction against (10,11.5).
                continue;
            }
            if (!Players.TryGetValue(p.Id, out var remote))
            {
                remote = new RemotePlayer { Id = p.Id, Name = p.Name, Appearance = p.Appearance };
                Players[p.Id] = remote;
            }
            remote.Name = p.Name;
            remote.Appearance = p.Appearance;
            // Samples are stamped with the local stopwatch when they arrive, which is the same
            // clock Tick passes to RemotePlayer.Update.
            var now = _clock.Elapsed.TotalSeconds;
            remote.AddSample(now, new Vec2(p.X, p.Y), p.Facing, p.Moving);
        }

        // ToList copies the keys so entries can be removed during the loop.
        foreach (var id in Players.Keys.ToList())
        {
            if (!alive.Contains(id)) Players.Remove(id);
        }
    }

    private void OnChat(ChatMessage c)
    {
        Chat.Add(new ChatLine(c.FromName, c.Text, c.System, c.FromId == SelfId, DateTime.Now));
        if (Chat.Count > 200) Chat.RemoveAt(0);

        if (!c.System)
        {
            // WorldView compares the expiry with Unix-epoch seconds.
            var now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
            // Bubbles last 5 seconds. A message from a player not in Players gets no bubble but
            // still goes into the log.
            if (c.FromId == SelfId)
            {
                SelfBubbleText = c.Text;
                SelfBubbleExpiry = now + 5.0;
            }
            else if (Players.TryGetValue(c.FromId, out var remote))
            {
                remote.BubbleText = c.Text;
                remote.BubbleExpiry = now + 5.0;
            }
        }
        ChatChanged?.Invoke();
    }

    private void OnPong(PongMessage p)
    {
        // Round trip in milliseconds, using the TickCount64 value that Tick sent and the server
        // echoed back; clamped at zero.
        PingMs = Environment.TickCount64 - p.ClientTime;
        if (PingMs < 0) PingMs = 0;
    }

    /// <summary>Advance local simulation + remote interpolation; call every frame with delta seconds.</summary>
    public void Tick(double dt)
    {
        if (Client is null || !Client.IsConnected) return;
        // Capping dt at 0.1 s keeps a stalled frame from moving the player more than 0.46 units in
        // one step (speed 4.6 × 0.1).
        if (dt > 0.1) dt = 0.1;
        if (dt < 0) dt = 0;

        // --- Local player prediction.
        if (!ChatOpen)
        {
            // This is the same 45° angle as Camera.Yaw, so the keys follow screen axes. Up works
            // out to about (0.707, 0.707), which is north-east in world space.
            const float yaw = MathF.PI / 4f;
            // World-space directions of screen up and screen right on the ground plane.
            var up = new Vec2(MathF.Sin(yaw), MathF.Cos(yaw));
            var right = new Vec2(MathF.Cos(yaw), -MathF.Sin(yaw));

            Vec2 input = Vec2.Zero;
            if (Up) input += up;
            if (Down) input -= up;
            if (Right) input += right;
            if (Left) input -= right;

            // Normalizing keeps diagonals at the same speed as single keys. Up+Right sums to
            // (1.414, 0) and becomes (1, 0), then is scaled to 4.6 units per second.
            if (input.LengthSquared > 0.0001f)
            {
                input = input.Normalized();
                SelfMoving = true;
                SelfFacing = MathF.Atan2(input.Y, input.X);
                SelfVelocity = input * 4.6f;
                var next = SelfPos + SelfVelocity * (float)dt;
                SelfPos = Collision.Resolve(Map, next, 0.42f);
                SelfAnimTime += (float)dt;
            }
            else
            {
                SelfMoving = false;
                SelfVelocity = Vec2.Zero;
            }
        }

        // --- 20 Hz move updates to the server.
        _moveSendAccum += dt;
        if (_moveSendAccum >= 0.05)
        {
            // Any overshoot is discarded rather than carried over. At 30 fps (0.033 s per frame),
            // a send happens every second frame, about every 0.067 s, which is roughly 15 Hz.
            _moveSendAccum = 0;
            if (Client is { } client)
            {
                client.SendMove(new MoveMessage
                {
                    Seq = ++_seq,
                    X = SelfPos.X,
                    Y = SelfPos.Y,
                    Facing = SelfFacing,
                    Moving = SelfMoving,
                });
            }
        }

        // --- periodic ping
        _pingAccum += dt;
        if (_pingAccum >= 2.0)
        {
            _pingAccum = 0;
            Client?.SendPing(Environment.TickCount64);
        }

        // --- remote interpolation
        var now = _clock.Elapsed.TotalSeconds;
        // Remote players keep updating while chat is open; ChatOpen only blocks local movement
        // input.
        foreach (var remote in Players.Values)
            remote.Update(now, dt);
    }
}
