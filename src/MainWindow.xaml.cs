/*
 * Hosts the game client: a connect form over a world view, a chat log and a HUD, all fed by one
 * GameController and one Camera that are handed to the World element. Controller events add chat
 * lines, report status and bring the connect form back on disconnect. Each rendered frame measures
 * the time since the last frame, advances the controller and camera (or drifts the camera in
 * preview mode), redraws the world and refreshes the HUD four times a second. Key presses set the
 * controller's movement flags or open chat, and environment variables can trigger an automatic
 * connect and a timed screenshot.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Mmo.Client;

public partial class MainWindow : Window
{
    private readonly GameController _controller;
    private readonly Camera _camera = new();
    private readonly Stopwatch _frameClock = Stopwatch.StartNew();
    /// <summary>
    /// Stopwatch time in seconds of the previous frame, used to compute each frame's delta.
    /// </summary>
    private double _lastFrame;
    /// <summary>
    /// Seconds gathered since the last HUD refresh; reset to 0 each time it reaches 0.25.
    /// </summary>
    private double _hudAccum;
    /// <summary>
    /// Set while a button-started connect is awaiting, so repeated clicks are ignored.
    /// </summary>
    private bool _connecting;
    /// <summary>
    /// Copied into the controller's ChatOpen flag whenever ChatOpen changes it.
    /// </summary>
    private bool _chatOpen;

    public MainWindow()
    {
        InitializeComponent();

        // SelfName is replaced from the name box or EMBERFALL_NAME before each connect.
        _controller = new GameController("Wanderer");
        _controller.ChatChanged += OnChatChanged;
        _controller.Disconnected += OnDisconnected;
        _controller.StatusChanged += OnStatusChanged;

        // World draws with the same camera and controller instances that the frame loop updates.
        World.Camera = _camera;
        World.Controller = _controller;

        Loaded += MainWindow_Loaded;
        SizeChanged += MainWindow_SizeChanged;
        PreviewKeyDown += MainWindow_PreviewKeyDown;
        KeyUp += MainWindow_KeyUp;
        // Rendering fires once per frame on the UI thread and drives the whole game loop;
        // Window_Closing removes it again.
        CompositionTarget.Rendering += MainWindow_Rendering;

        // The suffix runs from 100 to 998, since the upper bound of Next is exclusive.
        NameBox.Text = "Wanderer" + Random.Shared.Next(100, 999);
        HostBox.Text = Environment.GetEnvironmentVariable("EMBERFALL_HOST") ?? "127.0.0.1";
        PortBox.Text = Environment.GetEnvironmentVariable("EMBERFALL_PORT") ?? "7777";
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Sizes the overlay to the whole window at load; later resizes go through SizeChanged.
        ConnectOverlay.Width = ActualWidth;
        ConnectOverlay.Height = ActualHeight;

        // Only the exact value "1" enables auto-connect; the task is not awaited, so
        // AutoConnectAsync shows its own errors.
        if (Environment.GetEnvironmentVariable("EMBERFALL_AUTOCONNECT") == "1")
            _ = AutoConnectAsync();

        StartScreenshotTimer();
    }

    private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Floors the overlay at 400 by 300, so a window 320 wide still gets an overlay 400 wide.
        var w = Math.Max(400, e.NewSize.Width);
        var h = Math.Max(300, e.NewSize.Height);
        ConnectOverlay.Width = w;
        ConnectOverlay.Height = h;
    }

    private async Task AutoConnectAsync()
    {
        ConnectButton.IsEnabled = false;
        ConnectStatus.Text = "Auto-connecting...";
        try
        {
            _controller.SelfName = Environment.GetEnvironmentVariable("EMBERFALL_NAME") ?? NameBox.Text;
            var port = int.Parse(Environment.GetEnvironmentVariable("EMBERFALL_PORT") ?? "7777");
            var host = Environment.GetEnvironmentVariable("EMBERFALL_HOST") ?? "127.0.0.1";
            await _controller.ConnectAsync(host, port);
            ConnectOverlay.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex) { ConnectStatus.Text = "Auto-connect failed: " + ex.Message; }
        finally { ConnectButton.IsEnabled = true; }
    }

    private async void ConnectButton_Click(object sender, RoutedEventArgs e)
    {
        // Blocks a second click while the connect is awaited; the finally block clears the flag
        // whether the connect succeeded or failed.
        if (_connecting) return;
        _connecting = true;
        ConnectButton.IsEnabled = false;
        ConnectStatus.Text = "Connecting...";
        try
        {
            _controller.SelfName = NameBox.Text;
            // int.Parse throws on non-numeric text, and the catch below turns that into a status
            // message.
            var port = int.Parse(PortBox.Text);
            await _controller.ConnectAsync(HostBox.Text, port);
            // The overlay hides only after ConnectAsync completes without throwing.
            ConnectOverlay.Visibility = Visibility.Collapsed;
        }
        catch (Exception ex)
        {
            ConnectStatus.Text = "Connection failed: " + ex.Message;
        }
        finally
        {
            ConnectButton.IsEnabled = true;
            _connecting = false;
        }
    }

    private void OnChatChanged()
    {
        // Only the newest entry is rendered, so each ChatChanged event adds exactly one line to
        // the log.
        var last = _controller.Chat[^1];
        var tb = new System.Windows.Controls.TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 1, 0, 1),
            FontSize = 12,
        };
        // System messages get a gold bullet and italic warm text with no sender; player lines get
        // a colored name prefix.
        if (last.System)
        {
            tb.Inlines.Add(new System.Windows.Documents.Run("• ")
            {
                Foreground = Palette.Brush(Palette.Gold),
            });
            tb.Inlines.Add(new System.Windows.Documents.Run(last.Text)
            {
                Foreground = Palette.Brush(Color.FromRgb(232, 200, 138)),
                FontStyle = FontStyles.Italic,
            });
        }
        else
        {
            // Your own messages use gold, and every other sender gets the color hashed from their
            // name, so a sender keeps one color across lines.
            var color = last.Self ? Palette.Brush(Palette.Gold) : ChatColors.NameColorBrush(last.From);
            tb.Inlines.Add(new System.Windows.Documents.Run(last.From + ": ")
            {
                Foreground = color,
                FontWeight = FontWeights.SemiBold,
            });
            tb.Inlines.Add(new System.Windows.Documents.Run(last.Text)
            {
                Foreground = System.Windows.Media.Brushes.WhiteSmoke,
            });
        }
        ChatLog.Children.Add(tb);
        // Keeps at most 160 lines by dropping the oldest from the top.
        while (ChatLog.Children.Count > 160)
            ChatLog.Children.RemoveAt(0);

        ChatScroll.ScrollToBottom();
    }

    private void OnDisconnected()
    {
        // Shows the connect form again and closes chat, so keys stop going to a hidden input.
        ConnectStatus.Text = "Disconnected.";
        StatusText.Text = "Disconnected";
        ConnectOverlay.Visibility = Visibility.Visible;
        ChatOpen(false);
    }

    private void OnStatusChanged(string status)
    {
        ConnectStatus.Text = status;
        StatusText.Text = status;
    }

    private void MainWindow_Rendering(object? sender, EventArgs e)
    {
        var now = _frameClock.Elapsed.TotalSeconds;
        // Delta is capped at 0.1 s, so a 2 s stall advances the game by only 0.1 s; a zero delta
        // skips the frame.
        var dt = now - _lastFrame;
        _lastFrame = now;
        if (dt > 0.1) dt = 0.1;
        if (dt <= 0) return;

        // The viewport is refreshed every frame, so window resizes need no separate camera
        // handling.
        _camera.SetViewport(World.ActualWidth, World.ActualHeight);

        if (_controller.Connected)
        {
            // Tick runs before the camera follows, so the camera uses this frame's position and
            // velocity; clamping comes last to keep the view inside the map.
            _controller.Tick(dt);
            _camera.SmoothFollow(_controller.SelfPos, _controller.SelfVelocity, (float)dt);
            _camera.ClampToMap(_controller.Map.Width, _controller.Map.Height);
        }
        else
        {
            // Preview mode moves the camera around (60, 48) at a fixed zoom, swinging x by up to
            // 17 and y by up to 12; the slower y term makes a wandering loop rather than a circle.
            var t = now * 0.12;
            _camera.CenterX = 60f + MathF.Cos((float)t) * 17f;
            _camera.CenterY = 48f + MathF.Sin((float)t * 0.8f) * 12f;
            _camera.Zoom = 24f;
        }

        World.InvalidateVisual();

        // HUD text refreshes every 0.25 s of capped frame time instead of every frame.
        _hudAccum += dt;
        if (_hudAccum >= 0.25)
        {
            _hudAccum = 0;
            UpdateHud();
        }
    }

    private void UpdateHud()
    {
        if (_controller.Connected)
        {
            StatusText.Text = "Connected · " + _controller.SelfName;
            PingText.Text = $"ping {_controller.PingMs:0} ms";
            // Adds 1 to the Players count to include the local player.
            PlayerCountText.Text = $"{_controller.Players.Count + 1} online";
        }
        else
        {
            StatusText.Text = "Preview mode";
            PingText.Text = "—";
            PlayerCountText.Text = "0 online";
        }
    }

    private void World_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Only the wheel's direction matters: a positive delta zooms one step one way, and any
        // other delta, zero included, steps the other way.
        _camera.AdjustZoom(e.Delta > 0 ? 1 : -1);
    }

    /// <summary>
    /// PreviewKeyDown tunnels, so it runs before the focused TextBox. While chat is open only
    /// Escape is taken, leaving other keys for ChatInput. While the connect form holds the focus,
    /// keys are left to it, except F11, F3 and F12, which type nothing.
    /// </summary>
    private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_chatOpen)
        {
            if (e.Key == Key.Escape) { ChatOpen(false); e.Handled = true; }
            return;
        }
        if (ConnectOverlay.IsKeyboardFocusWithin && e.Key is not (Key.F11 or Key.F3 or Key.F12)) return;

        switch (e.Key)
        {
            // Movement keys only set flags, which stay set until KeyUp clears them.
            case Key.W: case Key.Up:
                _controller.Up = true; e.Handled = true; break;
            case Key.S: case Key.Down:
                _controller.Down = true; e.Handled = true; break;
            case Key.A: case Key.Left:
                _controller.Left = true; e.Handled = true; break;
            case Key.D: case Key.Right:
                _controller.Right = true; e.Handled = true; break;
            case Key.Enter:
                ChatOpen(true); e.Handled = true; break;
            case Key.F11:
                ToggleFullscreen(); e.Handled = true; break;
            case Key.F3:
                World.Debug = !World.Debug; e.Handled = true; break;
            case Key.F12:
                // F12 always writes to the same file in Documents, replacing the previous capture.
                CaptureScreenshot(System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    "emberfall.png"));
                e.Handled = true; break;
        }
    }

    /// <summary>
    /// Clears the flags with no check for open chat or form focus.
    /// </summary>
    private void MainWindow_KeyUp(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.W: case Key.Up: _controller.Up = false; break;
            case Key.S: case Key.Down: _controller.Down = false; break;
            case Key.A: case Key.Left: _controller.Left = false; break;
            case Key.D: case Key.Right: _controller.Right = false; break;
        }
    }

    /// <summary>
    /// Enter sends the trimmed text only when it is non-empty and the controller is connected, and
    /// closes chat either way.
    /// </summary>
    private void ChatInput_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var text = ChatInput.Text.Trim();
            if (text.Length > 0 && _controller.Connected)
                _controller.Client?.SendChat(text);
            ChatOpen(false);
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            ChatOpen(false);
            e.Handled = true;
        }
    }

    private void ChatOpen(bool open)
    {
        // Chat opens only while connected, where its input box is shown; its text is cleared on
        // each open.
        _chatOpen = open && _controller.Connected;
        // Also tells the controller, keeping its ChatOpen flag equal to the window's.
        _controller.ChatOpen = _chatOpen;
        if (_chatOpen)
        {
            ChatInput.Visibility = Visibility.Visible;
            ChatInput.Focus();
            ChatInput.Text = "";
        }
        else
        {
            ChatInput.Visibility = Visibility.Collapsed;
            // Focus returns to the window so key events keep arriving there after the input hides.
            Keyboard.Focus(this);
        }
    }

    private void ToggleFullscreen()
    {
        // Maximized serves as fullscreen: dropping the border while maximized covers the screen,
        // and restoring brings the border back.
        if (WindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Normal;
            WindowStyle = WindowStyle.SingleBorderWindow;
        }
        else
        {
            WindowState = WindowState.Maximized;
            WindowStyle = WindowStyle.None;
        }
    }

    private void StartScreenshotTimer()
    {
        // Timed capture runs only when EMBERFALL_SHOT names a path; the delay defaults to 2.5 s,
        // EMBERFALL_SHOT_DELAY overrides it, and a value that does not parse makes TryParse set 0,
        // which is then raised to 0.1 s.
        var path = Environment.GetEnvironmentVariable("EMBERFALL_SHOT");
        if (string.IsNullOrEmpty(path)) return;
        var delay = 2.5;
        var delayEnv = Environment.GetEnvironmentVariable("EMBERFALL_SHOT_DELAY");
        if (delayEnv != null) double.TryParse(delayEnv, out delay);

        var timer = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Normal)
        {
            Interval = TimeSpan.FromSeconds(Math.Max(0.1, delay)),
        };
        timer.Tick += (_, _) =>
        {
            // Stopped first so the capture happens once; with EMBERFALL_EXIT set to 1 the window
            // then closes.
            timer.Stop();
            CaptureScreenshot(path);
            if (Environment.GetEnvironmentVariable("EMBERFALL_EXIT") == "1")
                Close();
        };
        timer.Start();
    }

    private void CaptureScreenshot(string path)
    {
        try
        {
            // Sizes are floored at 1 pixel so a zero-size window still yields a valid bitmap.
            var w = (int)Math.Max(1, ActualWidth);
            var h = (int)Math.Max(1, ActualHeight);
            // At 96 DPI one bitmap pixel equals one device-independent unit of the window.
            System.Windows.Media.Imaging.RenderTargetBitmap bmp = new(w, h, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(Root);
            System.Windows.Media.Imaging.PngBitmapEncoder png = new();
            png.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
            var dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                System.IO.Directory.CreateDirectory(dir);
            using var fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            png.Save(fs);
            // Each save or failure appends a line to a .log file next to the image path.
            System.IO.File.AppendAllText(path + ".log", $"saved {path} at {DateTime.Now:O}\n");
        }
        catch (Exception ex)
        {
            // The nested try keeps a failing log write from escaping the handler.
            try { System.IO.File.AppendAllText(path + ".log", $"FAILED: {ex}\n"); } catch { }
        }
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        // Unhooking Rendering stops the frame loop before the client disconnects.
        CompositionTarget.Rendering -= MainWindow_Rendering;
        _controller.Client?.Disconnect();
    }
}
