/*
 * Runs a TCP connection to the game server. ConnectAsync opens the socket and sends a HelloMessage
 * with the player name, then starts a background read loop and a background write loop. The send
 * methods only enqueue into an unbounded channel, and the write loop drains it in order, so
 * callers never wait on the network. The read loop decodes frames and posts each recognised
 * message type to the synchronization context captured at construction, so handlers run there.
 * Both loops share one cancellation source, which Disconnect cancels before closing the socket.
 */
using System.Net.Sockets;
using System.Threading.Channels;
using Mmo.Shared.Protocol;

namespace Mmo.Client;

/// <summary>
/// Async TCP client with game-friendly events marshalled to the UI thread.
/// Outgoing messages go through a channel drained by a write task so
/// the UI thread never blocks.
/// </summary>
public sealed class GameClient
{
    private readonly string _host;
    private readonly int _port;
    private readonly string _name;
    private readonly SynchronizationContext _ui;

    private TcpClient? _tcp;
    private NetworkStream? _stream;
    private CancellationTokenSource? _cts;
    private Task? _readTask;
    private Task? _writeTask;
    private readonly Channel<NetMessage> _outbox = Channel.CreateUnbounded<NetMessage>();

    public bool IsConnected { get; private set; }

    public event Action<WelcomeMessage>? Welcome;
    public event Action<SnapshotMessage>? Snapshot;
    public event Action<ChatMessage>? Chat;
    public event Action<PongMessage>? Pong;
    public event Action<string>? Disconnected;

    public GameClient(string host, int port, string name)
    {
        _host = host;
        _port = port;
        _name = name;
        // The context is captured when the client is constructed, so it must be created on the UI
        // thread for events to arrive there; with no current context, a plain
        // SynchronizationContext posts to the thread pool.
        _ui = SynchronizationContext.Current ?? new SynchronizationContext();
    }

    public async Task ConnectAsync(CancellationToken ct)
    {
        _tcp = new TcpClient();
        await _tcp.ConnectAsync(_host, _port, ct);
        _tcp.NoDelay = true;
        _stream = _tcp.GetStream();
        _cts = new CancellationTokenSource();
        IsConnected = true;

        // The hello is written directly, before either loop starts, so it is always the first
        // frame on the wire, ahead of anything already queued by SendMove, SendChat or SendPing.
        await FrameCodec.WriteAsync(_stream, new HelloMessage { Name = _name }, ct);
        _readTask = Task.Run(ReadLoopAsync);
        _writeTask = Task.Run(WriteLoopAsync);
    }

    /// <summary>
    /// These only enqueue. Messages sent before ConnectAsync wait in the channel until the write
    /// loop starts draining it.
    /// </summary>
    public void SendMove(MoveMessage message) => _outbox.Writer.TryWrite(message);
    public void SendChat(string text) => _outbox.Writer.TryWrite(new ChatMessage { Text = text });
    public void SendPing(long clientTime) => _outbox.Writer.TryWrite(new PingMessage { ClientTime = clientTime });

    public void Disconnect()
    {
        IsConnected = false;
        try { _cts?.Cancel(); } catch { }
        try { _tcp?.Close(); } catch { }
    }

    private async Task ReadLoopAsync()
    {
        try
        {
            while (!_cts!.IsCancellationRequested && _stream is not null)
            {
                var message = await FrameCodec.ReadAsync(_stream, _cts.Token);
                // A null frame ends the loop and falls through to the "connection closed" notice
                // below.
                if (message is null) break;
                switch (message)
                {
                    case WelcomeMessage w:
                        _ui.Post(_ => Welcome?.Invoke(w), null);
                        break;
                    case SnapshotMessage s:
                        _ui.Post(_ => Snapshot?.Invoke(s), null);
                        break;
                    case ChatMessage c:
                        _ui.Post(_ => Chat?.Invoke(c), null);
                        break;
                    case PongMessage p:
                        _ui.Post(_ => Pong?.Invoke(p), null);
                        break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            IsConnected = false;
            _ui.Post(_ => Disconnected?.Invoke("read error: " + ex.Message), null);
            return;
        }

        // Reached when the stream ends or the loop is cancelled, so a local Disconnect also
        // reports "connection closed".
        IsConnected = false;
        _ui.Post(_ => Disconnected?.Invoke("connection closed"), null);
    }

    private async Task WriteLoopAsync()
    {
        try
        {
            await foreach (var message in _outbox.Reader.ReadAllAsync(_cts!.Token))
            {
                if (_stream is null) break;
                await FrameCodec.WriteAsync(_stream, message, _cts.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // Connection will surface via the read loop.
        }
    }
}
