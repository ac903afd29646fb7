namespace velsaRa.Application.Abstractions;

using velsaRa.Domain.Auth;
using velsaRa.Domain.Guardian;
using velsaRa.Domain.Org;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.SignatureVerify;
using velsaRa.Domain.Tokens.Eid;

/// <summary>The signed-in portal session, kept across runs.</summary>
public interface IWebSessionStore
{
    WebSession? Current { get; }
    event EventHandler<WebSession?> Changed;
    /// <summary>Drops the session (the portal no longer accepts it), in memory and in storage.</summary>
    Task ExpireAsync(CancellationToken ct = default);
}

/// <summary>What is cached about the signed-in person for the current session.</summary>
public interface ISessionIdentityCache
{
    void Clear();
}

public interface IClock
{
    DateTimeOffset UtcNow { get; }
}

/// <summary>An operator-set portal address that replaces the configured one; null when none is set.</summary>
public interface IPortalAddressOverride
{
    Uri? Current { get; }
}

/// <summary>Where signed PDFs are saved.</summary>
public interface ISignedPdfStore
{
    /// <summary>Saves the PDF under a name derived from <paramref name="originalName"/>; returns the full path.</summary>
    string Save(byte[] pdf, string originalName);
}

public interface IPdfPageRenderer
{
    /// <summary>One page as PNG, <paramref name="pixelWidth"/> wide; null when it cannot be rendered.</summary>
    Task<byte[]?> RenderPngAsync(byte[] pdf, int pageIndex, uint pixelWidth, CancellationToken ct = default);
}

/// <summary>Signs a PDF (PAdES) with the signing key of an open token session.</summary>
public interface ITokenPdfSigner
{
    Task<Result<PadesCompleted>> SignAsync(ITokenSession session, TokenPdfSignRequest request, CancellationToken ct = default);
}

/// <summary>Remote (phone-approved) signing of a PDF digest, and registration of the signed PDF.</summary>
public interface IPdfDigestSigningService
{
    Task<Result<DigestSignSession>> StartAsync(byte[] dtbs, string fileName, string? onBehalfOf, CancellationToken ct = default);
    Task<Result<DigestSignStatus>> PollAsync(Guid sessionId, CancellationToken ct = default);
    Task<Result> RegisterAsync(PdfSignatureRegistration registration, CancellationToken ct = default);
}

/// <summary>Checks the signatures of a PDF.</summary>
public interface IPdfSignatureVerifier
{
    /// <summary><paramref name="options"/> is the validator's options object as JSON (e.g. <c>{"offline":true}</c>).</summary>
    Task<PdfVerifyOutcome> VerifyAsync(byte[] pdf, string options, CancellationToken ct = default);
}

/// <summary>The organizations the signed-in person belongs to.</summary>
public interface IOrgService
{
    /// <summary>The list with names in <paramref name="lang"/> ("mn" or "en").</summary>
    Task<Result<IReadOnlyList<OrgListItem>>> ListAsync(string lang, CancellationToken ct = default);
}

/// <summary>Sign-in and sign-out of the citizen with the portal.</summary>
public interface ICitizenAuthService
{
    /// <summary>Starts a sign-in with the national ID; the portal asks the person's phone to approve it.</summary>
    Task<Result<SignInChallenge>> StartAsync(string nationalId, CancellationToken ct = default);

    /// <summary>One status check: null while the approval is pending; the session (now current) once approved.</summary>
    Task<Result<WebSession?>> PollAsync(string sessionId, CancellationToken ct = default);

    /// <summary>Polls until the sign-in is approved (the session becomes current), refused or expired.</summary>
    Task<Result<WebSession>> WaitAsync(string sessionId, CancellationToken ct = default);

    /// <summary>Ends the portal session and drops the local one.</summary>
    Task LogoutAsync(CancellationToken ct = default);
}

/// <summary>A started sign-in: the id to poll and the 5-digit code both screens show.</summary>
public sealed record SignInChallenge(string SessionId, string Code, DateTimeOffset? ExpiresAt);

/// <summary>The children the signed-in guardian is responsible for.</summary>
public interface IGuardianService
{
    Task<Result<IReadOnlyList<GuardianChild>>> ListChildrenAsync(CancellationToken ct = default);
}

/// <summary>What the dashboard shows from the portal: sign-ins and the devices signed in.</summary>
public interface IDashboardService
{
    Task<Result<DashboardSummary>> GetAsync(CancellationToken ct = default);
}

public sealed record DashboardSummary(DateTimeOffset? LastLoginAt, int LoginCount, IReadOnlyList<DashboardDevice> Devices);

public sealed record DashboardDevice(string Platform, string Status, DateTimeOffset CreatedAt);

/// <summary>The signed-in person's profile as the portal gives it.</summary>
public sealed record UserProfile(
    string FullName,
    string Status,
    string? RegNumber,
    string? NationalId,
    int KycLevel,
    TokenOrganization? Organization = null);

public interface IUserProfileService
{
    Task<Result<UserProfile>> GetMeAsync(CancellationToken ct = default);
}

/// <summary>Which certificate the eSign bridge presents for software signing.</summary>
public enum EsignCertOption
{
    Sign,
    Auth,
}

/// <summary>The eSign signing mode: with the token, or with the portal.</summary>
public interface IEsignPreferences
{
    bool UseToken { get; }
    event EventHandler<bool>? UseTokenChanged;
    void SetUseToken(bool value);
}

/// <summary>The main window's handle (HWND), for pickers and dialogs.</summary>
public interface IWindowHandleProvider
{
    nint Handle { get; }
}

/// <summary>One entry of the desktop activity log.</summary>
public sealed record DashboardActivity(
    Guid Id,
    string Type,
    string State,
    string Result,
    string Source,
    string? Detail,
    DateTimeOffset CreatedAt);
