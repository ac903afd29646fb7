using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.ViewModels.Pages;

/// <summary>
/// State of the token's signing certificate, rendered as one badge model: the token row,
/// tooltips and the picker all read this instead of separate revoked/expired flags.
/// </summary>
public static class TokenSignState
{
    /// <summary>
    /// Checks run in a fixed order, so each certificate gets exactly one state: missing, then
    /// revoked, then expired, then revocation knowledge.
    /// </summary>
    public static EidCertStateKind Of(
        IReadOnlyList<EidTokenObject> objects,
        IReadOnlyList<EidTokenCertificate> certs,
        bool revocationKnown,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(certs);
        byte[]? id = EidKeyPolicy.KeyId(EidKeyRole.Sign, objects);
        var cert = id is null ? null : certs.FirstOrDefault(c => c.KeyId.AsSpan().SequenceEqual(id));
        if (cert is null)
        {
            return EidCertStateKind.None;
        }

        // Revocation is checked before validity, so a revoked certificate that has also expired
        // still shows Revoked.
        if (cert.Revoked)
        {
            return EidCertStateKind.Revoked;
        }

        if (!cert.IsValid(now))
        {
            return EidCertStateKind.Expired;
        }

        // Without known revocation status the certificate is reported as Unverified.
        return revocationKnown ? EidCertStateKind.Valid : EidCertStateKind.Unknown;
    }
}
