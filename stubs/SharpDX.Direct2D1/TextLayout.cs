// Stand-in for SharpDX.DirectWrite's TextLayout (see README.md): the text is laid out with
// System.Drawing's font metrics instead of DirectWrite's: one cluster a character (a surrogate
// pair is one), lines broken at newlines and wrapped after whitespace to the maximum width,
// aligned to the leading edge and the top.
using System;
using System.Collections.Generic;
using System.Drawing;
using SharpDX.Mathematics.Interop;

namespace SharpDX.DirectWrite
{
    public struct TextMetrics
    {
        public float Left;
        public float Top;
        public float Width;
        public float WidthIncludingTrailingWhitespace;
        public float Height;
        public int LineCount;
    }

    public struct OverhangMetrics
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
    }

    public struct HitTestMetrics
    {
        public int TextPosition;
    }

    public struct ClusterMetrics
    {
        public float Width;
        public short Length;
        public bool IsWhitespace;
        public bool IsNewline;
        public bool IsSoftHyphen;
    }

    public class TextLayout : SharpDX.DXGI.StandInObject
    {
        private readonly ClusterMetrics[] clusters;
        private readonly float[] clusterX;
        private readonly int[] clusterLine;
        private readonly List<float> lineWidths = new List<float>();
        private readonly List<float> fullLineWidths = new List<float>();
        private readonly float lineHeight;

        public TextLayout(Factory factory, string text, TextFormat textFormat, float maxWidth, float maxHeight)
        {
            Text = text;
            TextFormat = textFormat;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;

            var style = System.Drawing.FontStyle.Regular;
            // Weight is reduced to bold from SemiBold up, and oblique and italic both become
            // italic. The stretch and the format's font collection are not used, where DirectWrite
            // matches each of them.
            if (textFormat.FontWeight >= FontWeight.SemiBold) style |= System.Drawing.FontStyle.Bold;
            if (textFormat.FontStyle != FontStyle.Normal) style |= System.Drawing.FontStyle.Italic;
            var list = new List<ClusterMetrics>();
            using (var font = new Font(textFormat.FontFamilyName, textFormat.FontSize, style, GraphicsUnit.Pixel))
            using (var image = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(image))
            using (var format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                lineHeight = font.GetHeight(graphics);
                for (int i = 0; i < text.Length; i += list[list.Count - 1].Length)
                {
                    short length = (short)(char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1);
                    var cluster = text.Substring(i, length);
                    // Each character is its own cluster, so a carriage return followed by a line
                    // feed makes two newline clusters and so two line breaks, where DirectWrite
                    // takes the pair as one break; combining marks are likewise not joined to
                    // their base.
                    bool newline = cluster == "\n" || cluster == "\r";
                    list.Add(new ClusterMetrics
                    {
                        Width = newline ? 0 : graphics.MeasureString(cluster, font, PointF.Empty, format).Width,
                        Length = length,
                        IsWhitespace = char.IsWhiteSpace(cluster, 0),
                        IsNewline = newline,
                        IsSoftHyphen = cluster == "\u00AD"
                    });
                }
            }
            clusters = list.ToArray();
            clusterX = new float[clusters.Length];
            clusterLine = new int[clusters.Length];

            // Lines: a newline ends one; a word that would pass the maximum width starts a new one.
            float x = 0;
            int lineStart = 0;
            for (int i = 0; i < clusters.Length; i++)
            {
                if (!clusters[i].IsWhitespace && x > 0 && (i == 0 || clusters[i - 1].IsWhitespace))
                {
                    float word = 0;
                    for (int j = i; j < clusters.Length && !clusters[j].IsWhitespace; j++)
                        word += clusters[j].Width;
                    // Always wraps, because the format's WordWrapping is not read. A word wider
                    // than the maximum width stays whole on its own line, where DirectWrite's Wrap
                    // breaks it to fit.
                    if (x + word > maxWidth)
                    {
                        EndLine(lineStart, i);
                        lineStart = i;
                        x = 0;
                    }
                }
                clusterX[i] = x;
                clusterLine[i] = lineWidths.Count;
                x += clusters[i].Width;
                if (clusters[i].IsNewline)
                {
                    EndLine(lineStart, i + 1);
                    lineStart = i + 1;
                    x = 0;
                }
            }
            EndLine(lineStart, clusters.Length);
        }

        public string Text { get; private set; }
        public TextFormat TextFormat { get; private set; }
        /// <summary>
        /// Fixed at construction; SharpDX lets MaxWidth and MaxHeight be set later, which lays the
        /// text out again.
        /// </summary>
        public float MaxWidth { get; private set; }
        public float MaxHeight { get; private set; }
        public TextAlignment TextAlignment { get; set; }
        public ParagraphAlignment ParagraphAlignment { get; set; }

        /// <summary>A line's width leaves out its trailing whitespace.</summary>
        private void EndLine(int start, int end)
        {
            float width = 0, fullWidth = 0;
            for (int i = start; i < end; i++)
            {
                if (!clusters[i].IsWhitespace)
                    width = clusterX[i] + clusters[i].Width;
                if (!clusters[i].IsNewline)
                    fullWidth = clusterX[i] + clusters[i].Width;
            }
            lineWidths.Add(width);
            fullLineWidths.Add(fullWidth);
        }

        public TextMetrics Metrics
        {
            get
            {
                float width = 0, fullWidth = 0;
                foreach (var w in lineWidths)
                    width = Math.Max(width, w);
                foreach (var w in fullLineWidths)
                    fullWidth = Math.Max(fullWidth, w);
                return new TextMetrics { Left = 0, Top = 0, Width = width, WidthIncludingTrailingWhitespace = fullWidth, Height = lineWidths.Count * lineHeight, LineCount = lineWidths.Count };
            }
        }

        /// <summary>How far the text passes each edge of the layout box (negative when inside it).</summary>
        public OverhangMetrics OverhangMetrics
        {
            get
            {
                var metrics = Metrics;
                // Measured from line advances rather than from glyph ink, as DirectWrite does, so
                // a glyph reaching past its advance is not counted.
                return new OverhangMetrics { Left = -metrics.Left, Top = -metrics.Top, Right = metrics.Left + metrics.Width - MaxWidth, Bottom = metrics.Top + metrics.Height - MaxHeight };
            }
        }

        /// <summary>The widest run of clusters that can't be wrapped.</summary>
        public float DetermineMinWidth()
        {
            float widest = 0, word = 0;
            foreach (var cluster in clusters)
            {
                word = cluster.IsWhitespace ? 0 : word + cluster.Width;
                widest = Math.Max(widest, word);
            }
            return widest;
        }

        public ClusterMetrics[] GetClusterMetrics()
        {
            return (ClusterMetrics[])clusters.Clone();
        }

        /// <summary>The caret point before (or, trailing, after) the cluster at a text position.</summary>
        public HitTestMetrics HitTestTextPosition(int textPosition, RawBool isTrailingHit, out float pointX, out float pointY)
        {
            int index = ClusterAt(textPosition);
            if (index < 0)
            {
                pointX = 0;
                pointY = 0;
                return new HitTestMetrics { TextPosition = 0 };
            }
            pointX = clusterX[index] + (isTrailingHit ? clusters[index].Width : 0);
            pointY = clusterLine[index] * lineHeight;
            return new HitTestMetrics { TextPosition = PositionOf(index) };
        }

        /// <summary>The nearest cluster to a point; isInside tells if the point lies on it.</summary>
        public HitTestMetrics HitTestPoint(float pointX, float pointY, out RawBool isTrailingHit, out RawBool isInside)
        {
            isTrailingHit = false;
            isInside = false;
            if (clusters.Length == 0)
                return new HitTestMetrics { TextPosition = 0 };

            int line = Math.Max(0, Math.Min(lineWidths.Count - 1, (int)Math.Floor(pointY / lineHeight)));
            int nearest = -1;
            for (int i = 0; i < clusters.Length; i++)
            {
                if (clusterLine[i] != line)
                    continue;
                if (nearest < 0 || clusterX[i] <= pointX)
                    nearest = i;
            }
            if (nearest < 0)
                nearest = clusters.Length - 1;
            var right = clusterX[nearest] + clusters[nearest].Width;
            isTrailingHit = pointX > clusterX[nearest] + clusters[nearest].Width / 2;
            isInside = pointY >= 0 && pointY < lineWidths.Count * lineHeight && pointX >= clusterX[nearest] && pointX < right && !clusters[nearest].IsNewline;
            return new HitTestMetrics { TextPosition = PositionOf(nearest) };
        }

        private int ClusterAt(int textPosition)
        {
            int position = 0;
            for (int i = 0; i < clusters.Length; i++)
            {
                if (textPosition < position + clusters[i].Length)
                    return i;
                position += clusters[i].Length;
            }
            return clusters.Length - 1;
        }

        private int PositionOf(int index)
        {
            int position = 0;
            for (int i = 0; i < index; i++)
                position += clusters[i].Length;
            return position;
        }
    }
}
