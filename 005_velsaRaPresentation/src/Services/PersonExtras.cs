using velsaRa.Application.Abstractions;
using velsaRa.Domain.Auth;

namespace velsaRa.Presentation.Services;

/// <summary>
/// What is known about the signed-in person besides the profile: the certificate load state and
/// how many of the person's certificates are valid. Shared by the pages (one instance); the
/// dashboard loads it, the profile page reads it. A new or ended session starts it over.
/// </summary>
public sealed class PersonExtras : IDisposable
{
    private readonly ICitizenCertificateService _certificates;
    private readonly IWebSessionStore _sessions;
    private int _generation;

    public PersonExtras(ICitizenCertificateService certificates, IWebSessionStore sessions)
    {
        _certificates = certificates;
        _sessions = sessions;
        _sessions.Changed += OnSessionChanged;
    }

    public ExtrasLoad CertificatesLoad { get; private set; } = ExtrasLoad.NotLoaded;

    /// <summary>The certificates the portal marks valid (revoked and expired ones are left out).</summary>
    public int ValidCertificateCount { get; private set; }

    /// <summary>Asks the portal for the person's certificates; a load that a newer one or a session change overtook is dropped.</summary>
    public async Task LoadAsync(CancellationToken ct = default)
    {
        var generation = Interlocked.Increment(ref _generation);
        CertificatesLoad = ExtrasLoad.Loading;
        var result = await _certificates.ListAsync(ct);
        if (generation != Volatile.Read(ref _generation))
            return;
        if (result.IsSuccess)
            ValidCertificateCount = result.Value.Certificates.Count(c => c.IsValid);
        CertificatesLoad = result.IsSuccess ? ExtrasLoad.Loaded : ExtrasLoad.Failed;
    }

    private void OnSessionChanged(object? sender, WebSession? session)
    {
        Interlocked.Increment(ref _generation);
        CertificatesLoad = ExtrasLoad.NotLoaded;
        ValidCertificateCount = 0;
    }

    public void Dispose() => _sessions.Changed -= OnSessionChanged;
}

/// <summary>The profile's verification (KYC) level as the profile page shows it.</summary>
public static class ProfileLabels
{
    /// <summary>The highest level the portal gives.</summary>
    public const int MaxLevel = 3;

    /// <summary>The level's name (<c>Profile_Kyc_0</c>…<c>_3</c>).</summary>
    public static string Kyc(int level, ILocalizationService l10n)
        => l10n.GetString("Profile_Kyc_" + Math.Clamp(level, 0, MaxLevel));

    /// <summary>The level as filled and empty dots, e.g. ●●○ for level 2.</summary>
    public static string Verification(int level)
    {
        var filled = Math.Clamp(level, 0, MaxLevel);
        return new string('●', filled) + new string('○', MaxLevel - filled);
    }
}
