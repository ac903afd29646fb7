/*
 * Converts a stamp frame between page coordinates, with Y measured up from the bottom edge, and
 * scaled view coordinates measured down from the top. FromView and Nudged both end in Clamped, so
 * each moved frame is rounded to whole units and kept between 0 and the page size minus the frame
 * size.
 */
namespace velsaRa.Presentation.Services;

public static class StampGeometry
{
    public const double Step = 1, BigStep = 10;

    public static bool Fits(StampFrame f, double pageWidth, double pageHeight)
        => f.Width > 0 && f.Height > 0 && f.Width <= pageWidth && f.Height <= pageHeight;

    public static StampFrame Clamped(StampFrame f, double pageWidth, double pageHeight)
    {
        var c = f;
        // For example, X 590.4 with width 100 on a 595-wide page rounds to 590 and is then capped
        // at 495. A frame wider than the page is pinned to 0.
        c.X = Math.Min(Math.Max(Round(f.X), 0), Math.Max(Math.Floor(pageWidth - f.Width), 0));
        c.Y = Math.Min(Math.Max(Round(f.Y), 0), Math.Max(Math.Floor(pageHeight - f.Height), 0));
        return c;
    }

    public static ViewRect ToView(StampFrame f, double pageHeight, double scale)
        => new(f.X * scale, (pageHeight - f.Y - f.Height) * scale, f.Width * scale, f.Height * scale);

    public static StampFrame FromView(double left, double top, StampFrame size, double pageWidth, double pageHeight, double scale)
    {
        var c = size;
        c.X = left / scale;
        c.Y = pageHeight - top / scale - size.Height;
        return Clamped(c, pageWidth, pageHeight);
    }

    public static StampFrame Nudged(StampFrame f, double dx, double dy, double pageWidth, double pageHeight)
    {
        var c = f;
        c.X = f.X + dx;
        c.Y = f.Y + dy;
        return Clamped(c, pageWidth, pageHeight);
    }

    public static double Scale(double pageWidth, double pageHeight, double maxWidth, double maxHeight)
        => pageWidth <= 0 || pageHeight <= 0 ? 1 : Math.Min(maxWidth / pageWidth, maxHeight / pageHeight);

    public static int Millimetres(double pt) => (int)Round(pt * 25.4 / 72); // whole mm, rounded half-away

    private static double Round(double v) => Math.Round(v, MidpointRounding.AwayFromZero);
}
