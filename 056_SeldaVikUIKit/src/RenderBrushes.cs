/*
 * Builds a fixed palette of Direct2D solid-colour brushes against one render target and hands them
 * out in three ways. They are available as named properties, by eCustomBrush value through a
 * lookup filled in the constructor, and as brushes created on demand and cached per Color4. Every
 * brush, cached ones included, is created from the stored render target. GetDefaultBrush depends
 * on the constructor having run, since that is where its lookup is filled.
 */
namespace SeldaVik.UIKit
{
    public class RenderBrushes
    {
        public SharpDX.Direct2D1.Brush DeviceNodeBg { get; protected set; }
        public SharpDX.Direct2D1.Brush ProxyNodeBg { get; protected set; }
        public SharpDX.Direct2D1.Brush ProxyNodeBgAlpha { get; protected set; }
        public SharpDX.Direct2D1.Brush ExposedNodeBg { get; protected set; }
        public SharpDX.Direct2D1.Brush NodeBg { get; protected set; }
        public SharpDX.Direct2D1.Brush NodeBgAlpha { get; protected set; }
        public SharpDX.Direct2D1.Brush NodeBorder { get; protected set; }
        public SharpDX.Direct2D1.Brush NodSelected { get; protected set; }
        public SharpDX.Direct2D1.Brush NodePendingAction { get; protected set; }
        public SharpDX.Direct2D1.Brush PinBg { get; protected set; }
        public SharpDX.Direct2D1.Brush PinBorder { get; protected set; }
        public SharpDX.Direct2D1.Brush PinSelected { get; protected set; }
        public SharpDX.Direct2D1.Brush Link { get; protected set; }
        public SharpDX.Direct2D1.Brush LinkDarker { get; protected set; }
        public SharpDX.Direct2D1.Brush LinkSelected { get; protected set; }
        public SharpDX.Direct2D1.Brush PendingLink { get; protected set; }
        public SharpDX.Direct2D1.Brush Black { get; protected set; }
        public SharpDX.Direct2D1.Brush VeryDarkGray { get; protected set; }
        public SharpDX.Direct2D1.Brush WhiteAlpha { get; protected set; }
        public SharpDX.Direct2D1.Brush Yellow { get; protected set; }
        public SharpDX.Direct2D1.Brush Orange { get; protected set; }
        public SharpDX.Direct2D1.Brush Purple { get; protected set; }
        public SharpDX.Direct2D1.Brush LightBlue { get; protected set; }
        public SharpDX.Direct2D1.Brush Red { get; protected set; }
        public SharpDX.Direct2D1.Brush DarkBlueAlpha { get; protected set; }
        public SharpDX.Direct2D1.Brush OrangeAlpha { get; protected set; }

        /// <summary>
        /// Cache for GetCustomBrush, keyed by the colour packed into one RGBA int. It gains an
        /// entry for each distinct packed colour requested, and no code here removes entries.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, SharpDX.Direct2D1.SolidColorBrush> custombrushes = new System.Collections.Generic.Dictionary<int, SharpDX.Direct2D1.SolidColorBrush>();

        /// <summary>
        /// Kept so GetCustomBrush can create new brushes after construction, against the same
        /// target as the palette.
        /// </summary>
        private SharpDX.Direct2D1.RenderTarget rt;
        public RenderBrushes(SharpDX.Direct2D1.RenderTarget rt)
        {
            this.rt = rt;

            this.DeviceNodeBg = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.6f, 0.6f, 0.8f, 1.0f));
            // Same colour as DeviceNodeBg, but a separate brush object, so the two properties
            // never share an instance.
            this.ProxyNodeBg = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.6f, 0.6f, 0.8f, 1.0f));
            // Same RGB as ProxyNodeBg at half opacity.
            this.ProxyNodeBgAlpha = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.6f, 0.6f, 0.8f, 0.5f));

            this.NodeBg = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.8f, 0.8f, 0.8f, 1.0f));
            this.NodeBgAlpha = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.8f, 0.8f, 0.8f, 0.75f));
            this.ExposedNodeBg = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.6f, 0.6f, 0.6f, 1.0f));
            this.NodSelected = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.5f, 0.8f, 0.5f, 1.0f));
            this.NodeBorder = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.3f, 0.3f, 0.3f, 1.0f));
            this.NodePendingAction = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.4f, 0.6f, 0.4f, 1.0f));

            this.PinBorder = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.8f, 0.8f, 0.8f, 1.0f));
            this.PinSelected = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.5f, 0.8f, 0.8f, 1.0f));
            this.PinBg = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.3f, 0.3f, 0.3f, 1.0f));

            this.Link = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0xFFDCDCDC));
            this.LinkDarker = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0xFF898989));
            this.LinkSelected = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.5f, 0.8f, 0.5f, 1.0f));
            this.PendingLink = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.5f, 0.8f, 0.8f, 1.0f));

            this.Black = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0f, 0f, 0f, 1.0f));
            this.WhiteAlpha = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(1f, 1f, 1f, 0.5f));

            this.Orange = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)(SharpDX.Color.Orange));

            // SharpDX.Color is a struct, so tempcol is a copy. Setting its A leaves Color.Orange
            // untouched. A value of 128 out of 255 converts to a Color4 alpha of about 0.502.
            SharpDX.Color tempcol = (SharpDX.Color.Orange);
            tempcol.A = 128;
            this.OrangeAlpha = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)tempcol);
            this.Purple = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)(SharpDX.Color.Purple));
            this.LightBlue = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)(SharpDX.Color.DarkCyan));
            this.DarkBlueAlpha = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.4f, 0.4f, 0.8f, 0.5f));
            this.VeryDarkGray = new SharpDX.Direct2D1.SolidColorBrush(rt, new SharpDX.Color4(0.1f, 0.1f, 0.1f, 1.0f));
            this.Red = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)SharpDX.Color.Red);
            this.Yellow = new SharpDX.Direct2D1.SolidColorBrush(rt, (SharpDX.Color4)SharpDX.Color.Yellow);

            // defaultbrushes is declared below the constructor, but field initialisers run before
            // any constructor body, so the dictionary already exists here. All six eCustomBrush
            // values receive an entry. Cyan maps to the LightBlue brush, which is built from
            // Color.DarkCyan.
            defaultbrushes.Add(eCustomBrush.Black, Black);
            defaultbrushes.Add(eCustomBrush.NodeBackGround, NodeBg);
            defaultbrushes.Add(eCustomBrush.NodeBorder, NodeBorder);
            defaultbrushes.Add(eCustomBrush.NodeSelected, NodSelected);
            defaultbrushes.Add(eCustomBrush.Orange, Orange);
            defaultbrushes.Add(eCustomBrush.Cyan, LightBlue);

        }

        private System.Collections.Generic.Dictionary<eCustomBrush, SharpDX.Direct2D1.Brush> defaultbrushes = new System.Collections.Generic.Dictionary<eCustomBrush, SharpDX.Direct2D1.Brush>();
        public SharpDX.Direct2D1.Brush GetDefaultBrush(eCustomBrush b)
        {
            // The indexer throws KeyNotFoundException for a value with no entry, such as an int
            // cast to eCustomBrush outside the six defined names.
            return defaultbrushes[b];
        }

        public SharpDX.Direct2D1.SolidColorBrush GetCustomBrush(SharpDX.Color4 color)
        {
            // ToRgba packs the four float channels into one int of 8-bit channels. Two Color4
            // values that differ only below that precision produce the same key and share one
            // brush.
            int key = color.ToRgba();

            // The first request for a packed colour creates and stores its brush. Every later
            // request with the same key returns that same instance.
            if (!custombrushes.ContainsKey(key))
            {
                custombrushes.Add(key, new SharpDX.Direct2D1.SolidColorBrush(rt, color));
            }

            return custombrushes[key];        
        }

        public void Dispose()
        {
            NodeBg.Dispose();
            NodeBorder.Dispose();
            NodSelected.Dispose();
        }

    }
}
