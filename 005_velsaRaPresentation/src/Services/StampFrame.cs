namespace velsaRa.Presentation.Services;

/// <summary>The stamp rectangle in PDF points, origin at the page's bottom left.</summary>
public record struct StampFrame(double X, double Y, double Width, double Height);

/// <summary>A rectangle in view pixels, origin at the top left.</summary>
public readonly record struct ViewRect(double Left, double Top, double Width, double Height);
