// Stand-in for CommunityToolkit.Maui: a snackbar prints one line, as the phone would show it; the keyboard
// helpers have no keyboard to move.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// Returns the builder unchanged, so no toolkit handlers or services get registered; the
        /// toolkit's own UseMauiCommunityToolkit registers them.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface IAlert
    {
        Task Show(CancellationToken token = default);
    }

    public interface ISnackbar : IAlert
    {
    }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color ActionButtonTextColor { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Microsoft.Maui.Font Font { get; set; }
        public Microsoft.Maui.Font ActionButtonFont { get; set; }
    }
}


namespace CommunityToolkit.Maui.Core.Platform
{
    public static class KeyboardExtensions
    {
        /// <summary>
        /// Both keyboard helpers return true at once and never touch a view. The toolkit's helpers
        /// show or hide the soft keyboard and report whether that worked.
        /// </summary>
        public static Task<bool> ShowKeyboardAsync(this ITextInput targetView, CancellationToken token = default) => Task.FromResult(true);
        public static Task<bool> HideKeyboardAsync(this ITextInput targetView, CancellationToken token = default) => Task.FromResult(true);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar : ISnackbar
    {
        private string _Text;
        private string _ActionButtonText;

        /// <summary>
        /// Only the message and button text are kept; the action, duration, colours and anchor are
        /// dropped. The toolkit's Snackbar uses all of them to show the bar and time it.
        /// </summary>
        public static ISnackbar Make(string message, Action action = null, string actionButtonText = "OK", TimeSpan? duration = null, SnackbarOptions visualOptions = null, IView anchor = null)
            => new Snackbar { _Text = message, _ActionButtonText = actionButtonText };

        /// <summary>Shows the bar; its action runs only if the user taps its button, which nobody does here.</summary>
        public Task Show(CancellationToken token = default)
        {
            Microsoft.Maui.Device.Show("snackbar", $"{_Text} [{_ActionButtonText}]");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Core
{
    public interface IDrawingLine
    {
        System.Collections.ObjectModel.ObservableCollection<PointF> Points { get; }
        Color LineColor { get; set; }
        float LineWidth { get; set; }
    }

    public class DrawingLineCompletedEventArgs : EventArgs
    {
        public DrawingLineCompletedEventArgs(IDrawingLine lineCompleted) => LineCompleted = lineCompleted;
        public IDrawingLine LineCompleted { get; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class DrawingLine : IDrawingLine
    {
        public System.Collections.ObjectModel.ObservableCollection<PointF> Points { get; } = new System.Collections.ObjectModel.ObservableCollection<PointF>();
        public Color LineColor { get; set; } = Colors.Black;
        public float LineWidth { get; set; } = 5;
    }

    /// <summary>A signature pad: keeps the strokes drawn on it and renders them as a PNG image.</summary>
    public class DrawingView : View
    {
        public System.Collections.ObjectModel.ObservableCollection<IDrawingLine> Lines { get; } = new System.Collections.ObjectModel.ObservableCollection<IDrawingLine>();
        public Color LineColor { get; set; } = Colors.Black;
        public float LineWidth { get; set; } = 5;

        public event EventHandler<DrawingLineCompletedEventArgs> DrawingLineCompleted;

        /// <summary>A stroke of the user's finger through the points.</summary>
        public void Draw(IEnumerable<PointF> points)
        {
            var line = new DrawingLine { LineColor = LineColor, LineWidth = LineWidth };
            foreach (var point in points)
            {
                line.Points.Add(point);
            }
            Lines.Add(line);
            DrawingLineCompleted?.Invoke(this, new DrawingLineCompletedEventArgs(line));
        }

        /// <summary>
        /// Every stroke is drawn black on white whatever its LineColor, and the token is ignored.
        /// The toolkit's DrawingView draws each line in its own colour.
        /// </summary>
        public Task<Stream> GetImageStream(double desiredWidth, double desiredHeight, CancellationToken token = default)
        {
            int width = Math.Max(1, (int)desiredWidth), height = Math.Max(1, (int)desiredHeight);
            var pixels = new byte[width * height];
            var points = Lines.SelectMany(l => l.Points).ToList();
            if (points.Count > 0)
            {
                float minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
                var scale = Math.Min((width - 1) / Math.Max(1f, points.Max(p => p.X) - minX), (height - 1) / Math.Max(1f, points.Max(p => p.Y) - minY));
                foreach (var line in Lines)
                {
                    var brush = Math.Max(1, (int)(line.LineWidth / 2));
                    for (int i = 0; i < line.Points.Count; i++)
                    {
                        var a = line.Points[Math.Max(0, i - 1)];
                        var b = line.Points[i];
                        var steps = (int)Math.Max(1, Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)) * scale);
                        for (int s = 0; s <= steps; s++)
                        {
                            int x = (int)((a.X + (b.X - a.X) * s / steps - minX) * scale), y = (int)((a.Y + (b.Y - a.Y) * s / steps - minY) * scale);
                            for (int dy = -brush; dy <= brush; dy++)
                            {
                                for (int dx = -brush; dx <= brush; dx++)
                                {
                                    if (x + dx >= 0 && x + dx < width && y + dy >= 0 && y + dy < height)
                                    {
                                        pixels[(y + dy) * width + x + dx] = 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return Task.FromResult<Stream>(new MemoryStream(Png.Encode(width, height, pixels)));
        }
    }

    /// <summary>A minimal PNG writer: black strokes on white, 8-bit grey.</summary>
    internal static class Png
    {
        private static readonly uint[] Crc = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c;
        }).ToArray();

        public static byte[] Encode(int width, int height, byte[] ink)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    raw.WriteByte(ink[y * width + x] == 1 ? (byte)0 : (byte)255);
                }
            }
            var compressed = new MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(compressed, System.IO.Compression.CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var bytes = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var length = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            png.Write(length);
            png.Write(bytes);
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc = Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            var end = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(end, crc ^ 0xFFFFFFFFu);
            png.Write(end);
        }
    }
}
