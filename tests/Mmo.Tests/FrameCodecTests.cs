using System.Text.Json;
using Mmo.Shared;
using Mmo.Shared.Protocol;
using Xunit;

namespace Mmo.Tests;

public sealed class FrameCodecTests
{
    [Fact]
    public async Task EveryMessageKind_RoundTripsWithItsFields_ThenCleanEndIsNull()
    {
        NetMessage[] sent =
        [
            new HelloMessage { Name = "Ada" },
            new WelcomeMessage { PlayerId = 7, Appearance = "ranger", Spawn = new Vec2(59f, 40.5f) },
            new SnapshotMessage { Players = [new PlayerState { Id = 7, Name = "Ada", Appearance = "ranger", X = 1.5f, Y = 2.5f, Facing = -0.7f, Moving = true }] },
            new MoveMessage { Seq = 3, X = 4.25f, Y = 5.5f, Facing = 1.2f, Moving = true },
            new ChatMessage { Text = "hi", FromId = 7, FromName = "Ada", System = true },
            new PingMessage { ClientTime = 123456789012 },
            new PongMessage { ClientTime = 123456789012 },
        ];
        using var stream = new MemoryStream();
        foreach (var message in sent) await FrameCodec.WriteAsync(stream, message, default);
        // Rewind so reads start at the first frame; the seven frames sit back to back in the
        // stream.
        stream.Position = 0;

        foreach (var message in sent)
        {
            var received = await FrameCodec.ReadAsync(stream, default);
            Assert.IsType(message.GetType(), received);
            // Comparing the JSON of sent and received checks every serialised field at once,
            // without relying on message equality.
            Assert.Equal(JsonSerializer.Serialize(message), JsonSerializer.Serialize(received));
        }
        // A stream that ends exactly between frames gives null, not an exception.
        Assert.Null(await FrameCodec.ReadAsync(stream, default));
    }

    [Fact]
    public async Task StreamCutInsideAFrame_Throws()
    {
        using var whole = new MemoryStream();
        await FrameCodec.WriteAsync(whole, new ChatMessage { Text = "cut short" }, default);
        var bytes = whole.ToArray();

        // Dropping the last three bytes leaves a body short of its frame; both cuts must throw,
        // because null is kept for a clean end between frames.
        await Assert.ThrowsAsync<EndOfStreamException>(() => FrameCodec.ReadAsync(new MemoryStream(bytes[..^3]), default));
        await Assert.ThrowsAsync<EndOfStreamException>(() => FrameCodec.ReadAsync(new MemoryStream(bytes[..2]), default));
    }
}
