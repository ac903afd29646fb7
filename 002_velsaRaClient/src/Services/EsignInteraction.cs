using velsaRa.Presentation.Services;

namespace velsaRa.Client.Services;

/// <summary>The eSign bridge's prompts to the user behind <see cref="IEsignInteraction"/>; the interface names no members yet.</summary>
public sealed class EsignInteraction : IEsignInteraction
{
}
