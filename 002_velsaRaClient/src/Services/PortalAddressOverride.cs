using velsaRa.Application.Abstractions;

namespace velsaRa.Client.Services;

/// <summary>
/// The portal address override, resolved per use from <see cref="PortalAddressPreference"/>: null when no valid absolute
/// address is stored.
/// </summary>
internal sealed class PortalAddressOverride : IPortalAddressOverride
{
    /// <inheritdoc/>
    public Uri? Current
    {
        get
        {
            // The preference is re-read on every access, so a saved address applies at the next
            // use without a restart.
            var raw = PortalAddressPreference.Read();
            return raw is not null && Uri.TryCreate(raw, UriKind.Absolute, out var uri) ? uri : null;
        }
    }
}
