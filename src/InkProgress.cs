/*
 * A custom-drawn progress bar that paints a bar proportional to Value, or a sliding block when
 * Style is Marquee; property setters and timer ticks call Invalidate so OnPaint redraws.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal sealed class InkProgress : Control
{
    public ProgressBarStyle Style { get { return style; } set { style = value; Invalidate(); } }
    /// <summary>
    /// Clamped to 0..100, so the determinate fill never exceeds the track.
    /// </summary>
    public int Value { get { return value; } set { this.value = Math.Max(0, Math.Min(100, value)); Invalidate(); } }
    private int value, phase;
    private ProgressBarStyle style;
    private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
    /// <summary>
    /// The timer always runs but only advances phase in Marquee mode, cycling 0,6,...,114 every 100
    /// ms.
    /// </summary>
    public InkProgress() { DoubleBuffered = true; timer.Interval = 100; timer.Tick += delegate { if (style == ProgressBarStyle.Marquee) { phase = (phase + 6) % 120; Invalidate(); } }; timer.Start(); }
    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (var b = new SolidBrush(Color.FromArgb(223, 218, 195))) e.Graphics.FillRectangle(b, 1, 2, Width - 3, Height - 4);
        // With Width 200 and phase 60, the block starts at x=80 and is min(40,118)=40 wide; near
        // the end it shrinks to fit.
        using (var fill = new SolidBrush(Color.FromArgb(132, 158, 98)))
            if (style == ProgressBarStyle.Marquee) e.Graphics.FillRectangle(fill, Math.Max(2, (phase - 20) * Width / 100), 3, Math.Min(Width / 5, Width - Math.Max(2, (phase - 20) * Width / 100) - 2), Height - 6);
            else e.Graphics.FillRectangle(fill, 2, 3, (Width - 5) * value / 100, Height - 6);
        using (var pen = new Pen(Color.FromArgb(66, 71, 49), 1.4f)) e.Graphics.DrawPolygon(pen, new[] { new Point(1, 2), new Point(Width - 3, 1), new Point(Width - 2, Height - 3), new Point(2, Height - 1) });
    }
    /// <summary>
    /// The timer is disposed here.
    /// </summary>
    protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
}
