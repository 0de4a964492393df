using System.Net;
using System.Net.Sockets;
using Mmo.Client;
using Mmo.Server;
using Mmo.Shared;
using Xunit;

namespace Mmo.Tests;

/// <summary>The client's network jobs, end to end against the server stand-in on loopback.</summary>
public sealed class NetworkTests : IDisposable
{
    private readonly GameServer _server = new(0);
    private readonly UiThread _ui = new();

    public NetworkTests() => Task.Run(_server.Start).Wait();

    /// <summary>
    /// Running DisposeAsync on a pool thread means its awaits never need to resume on the thread
    /// blocked in Wait.
    /// </summary>
    public void Dispose() => Task.Run(() => _server.DisposeAsync().AsTask()).Wait();

    private GameController Join(string name)
    {
        var controller = new GameController(name);
        // SelfId stays 0 until the Welcome is handled; the server's ids start at 1.
        _ui.Run(() => controller.ConnectAsync("127.0.0.1", _server.Port));
        _ui.WaitUntil(() => controller.SelfId > 0);
        return controller;
    }

    private static void Hold(GameController controller, int frames)
    {
        // Each Tick is one 0.1 s frame, so four frames give 0.4 s of walking.
        for (var i = 0; i < frames; i++) controller.Tick(0.1);
    }

    [Fact]
    public void Connect_WelcomeSetsIdAndSpawn_AndNoServerThrows()
    {
        var controller = Join("Ada");

        Assert.True(controller.Connected);
        // The spawn must already be free: Resolve with the 0.42 player radius leaves it unchanged.
        Assert.Equal(controller.SelfPos, Collision.Resolve(controller.Map, controller.SelfPos, 0.42f));
        Assert.NotEqual(Vec2.Zero, controller.SelfPos);

        // Binding port 0 and then stopping gives a port that was just free and now has no
        // listener, so the connect is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        Assert.ThrowsAny<SocketException>(() => _ui.Run(() => new GameController("Bo").ConnectAsync("127.0.0.1", port)));
    }

    [Fact]
    public void Walk_MovesInScreenDirection_AndOthersSeeItThenLoseIt()
    {
        var walker = Join("Walker");
        var watcher = Join("Watcher");
        _ui.WaitUntil(() => watcher.Players.ContainsKey(walker.SelfId));
        var start = walker.SelfPos;

        // Screen up is world north-east at 45° yaw; four 0.1 s frames at 4.6 units/s.
        walker.Up = true;
        Hold(walker, 4);
        walker.Up = false;
        var moved = walker.SelfPos - start;
        // 4.6 units/s × 0.4 s = 1.84 units on the diagonal; at 45° each axis gets 1.84 × √0.5 ≈
        // 1.301.
        Assert.Equal(1.84f * MathF.Sqrt(0.5f), moved.X, 3);
        Assert.Equal(1.84f * MathF.Sqrt(0.5f), moved.Y, 3);

        // The watcher ticks in 0.02 s steps so its interpolation catches up with the last
        // snapshot.
        _ui.WaitUntil(() => Vec2.Distance(watcher.Players[walker.SelfId].RenderPos, walker.SelfPos) < 0.001f,
            () => watcher.Tick(0.02));
        Assert.Equal(walker.SelfName, watcher.Players[walker.SelfId].Name);

        walker.Client!.Disconnect();
        // Once the walker is gone the server stops listing it, and the watcher must drop it.
        _ui.WaitUntil(() => !watcher.Players.ContainsKey(walker.SelfId));
    }

    [Fact]
    public void Walk_IntoBuilding_StopsAtItsWall()
    {
        var walker = Join("Walker");
        var spawn = walker.SelfPos;

        // Up and Left together is world north: up the road from the plaza to the chapel's wall.
        walker.Up = walker.Left = true;
        // 120 frames of 0.1 s is 12 s, about 55 units at 4.6 units/s, so the walk ends pressed
        // against the wall.
        Hold(walker, 120);

        var chapel = walker.Map.Buildings.Single(b => b.Name == "Chapel");
        // The walker stops one radius short of the chapel's edge and does not slide sideways.
        Assert.Equal(chapel.Y - 0.42f, walker.SelfPos.Y, 3);
        Assert.Equal(spawn.X, walker.SelfPos.X, 3);
    }

    [Fact]
    public void Chat_RelaysToEveryone_WithSelfFlagAndBubble()
    {
        var speaker = Join("Speaker");
        var listener = Join("Listener");
        _ui.WaitUntil(() => listener.Players.ContainsKey(speaker.SelfId));

        speaker.Client!.SendChat("well met");
        // Wait until both have the line; Single below then proves it arrived exactly once.
        _ui.WaitUntil(() => speaker.Chat.Any(l => !l.System) && listener.Chat.Any(l => !l.System));

        var own = speaker.Chat.Single(l => !l.System);
        var heard = listener.Chat.Single(l => !l.System);
        Assert.Equal(("Speaker", "well met", true), (own.From, own.Text, own.Self));
        Assert.Equal(("Speaker", "well met", false), (heard.From, heard.Text, heard.Self));
        // The speaker was already in when the listener joined, so it saw the join line.
        Assert.Contains(speaker.Chat, l => l.System && l.Text.Contains("Listener"));

        // WorldView shows the bubble while Unix-epoch now is before the expiry.
        var now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        Assert.Equal("well met", speaker.SelfBubbleText);
        // The bubble lasts about 5 s; the lower bound of 4 allows time passed since it was set.
        Assert.InRange(speaker.SelfBubbleExpiry - now, 4.0, 5.0);
        var remote = listener.Players[speaker.SelfId];
        Assert.Equal("well met", remote.BubbleText);
        Assert.InRange(remote.BubbleExpiry - now, 4.0, 5.0);
    }

    [Fact]
    public void Ping_EveryTwoSeconds_MeasuresTheRoundTrip()
    {
        var controller = Join("Pinger");

        // 21 frames of 0.1 s is 2.1 s, just past the two-second ping interval.
        Hold(controller, 21);
        // The pong waits in the UI queue, so the measured round trip covers this pause.
        Thread.Sleep(40);
        _ui.WaitUntil(() => controller.PingMs >= 40);
        Assert.InRange(controller.PingMs, 40, 2000);
    }

    [Fact]
    public async Task ServerGoingAway_RaisesDisconnected()
    {
        var controller = Join("Ada");
        var reasons = new List<string>();
        controller.StatusChanged += reasons.Add;
        var disconnected = false;
        controller.Disconnected += () => disconnected = true;

        await _server.DisposeAsync();

        _ui.WaitUntil(() => disconnected);
        Assert.False(controller.Connected);
        Assert.StartsWith("Disconnected: ", Assert.Single(reasons));
    }
}
