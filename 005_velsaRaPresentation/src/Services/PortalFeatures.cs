namespace velsaRa.Presentation.Services;

/// <summary>
/// Portal features the client offers; a host may switch one off.
/// </summary>
public static class PortalFeatures
{
    /// <summary>Whether token certificates are issued through the portal; on by default.</summary>
    public static bool CertEnrollment { get; set; } = true;
}
