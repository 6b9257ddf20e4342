namespace MinecraftFreeLauncher;

/// <summary>
/// The PLAY page's hero: the image fills the panel under a dark shade so the white headline and
/// summary stay readable. Its labels are transparent, so they show this painting behind them.
/// </summary>
internal sealed class MinecraftHeroPanel : Panel
{
    private static readonly Color Shade = Color.FromArgb(150, 10, 24, 17);
    private Image? _heroImage;

    public MinecraftHeroPanel()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        DoubleBuffered = true;
        BackColor = Color.Transparent;
    }

    public Image? HeroImage
    {
        get => _heroImage;
        set { _heroImage = value; Invalidate(); }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if (_heroImage is null)
        {
            e.Graphics.Clear(Color.FromArgb(10, 24, 17));
            return;
        }
        // Scaled to cover the whole panel without distortion; the overflow is cut off evenly.
        var scale = Math.Max((float)Width / _heroImage.Width, (float)Height / _heroImage.Height);
        var width = _heroImage.Width * scale;
        var height = _heroImage.Height * scale;
        e.Graphics.DrawImage(_heroImage, (Width - width) / 2, (Height - height) / 2, width, height);
        using var shade = new SolidBrush(Shade);
        e.Graphics.FillRectangle(shade, ClientRectangle);
    }
}
