using System.Buffers.Binary;
using System.Text.Json;

namespace Mmo.Shared.Protocol;

/// <summary>
/// One message a frame: a 4-byte big-endian body length, then the message as UTF-8 JSON.
/// </summary>
public static class FrameCodec
{
    public static async Task WriteAsync(Stream stream, NetMessage message, CancellationToken ct)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(message);
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32BigEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        // One write per frame, so frames from one writer never interleave.
        await stream.WriteAsync(frame, ct);
        await stream.FlushAsync(ct);
    }

    /// <summary>
    /// Returns null when the stream ends cleanly between frames; throws
    /// <see cref="EndOfStreamException"/> when it ends inside one.
    /// </summary>
    public static async Task<NetMessage?> ReadAsync(Stream stream, CancellationToken ct)
    {
        var header = new byte[4];
        var read = await stream.ReadAtLeastAsync(header, header.Length, throwOnEndOfStream: false, ct);
        if (read == 0) return null;
        if (read < header.Length) throw new EndOfStreamException("stream ended inside a frame header");

        var body = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
        await stream.ReadExactlyAsync(body, ct);
        return JsonSerializer.Deserialize<NetMessage>(body);
    }
}
