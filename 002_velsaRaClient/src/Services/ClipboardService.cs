using velsaRa.Presentation.Services;

namespace velsaRa.Client.Services;

/// <summary>The Windows clipboard behind <see cref="IClipboardService"/>; the interface names no members yet.</summary>
public sealed class ClipboardService : IClipboardService
{
}
