using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens;

namespace velsaRa.Infrastructure.Demo;

public sealed partial class DemoAwareTokenRegistry
{
    /// <summary>
    /// Provider that answers for the demo card while demo mode is active.
    /// </summary>
    private readonly DemoTokenProvider _demo;
}

/// <summary>
/// The demo card as a token provider: one token in one reader. Sessions are
/// <see cref="DemoTokenSession"/>s; card administration is refused like the rest of demo mode.
/// </summary>
public sealed class DemoTokenProvider : ICryptoTokenProvider
{
    private readonly DemoToken _token;

    public DemoTokenProvider(DemoToken token) => _token = token;

    public string Id => "demo";
    public string DisplayName => "eID (demo)";
    public TokenBackend Backend => TokenBackend.Pkcs11;
    public bool IsAvailable => true;

    private TokenInfo Info => new(DemoToken.Serial, _token.Label, "EnterSafe (demo)", "PKCS#15 emulated",
        DemoToken.Serial, DemoToken.Reader, new TokenCapabilities(true));

    public Task<Result<IReadOnlyList<TokenInfo>>> ListTokensAsync(CancellationToken ct = default)
        => Task.FromResult(Result<IReadOnlyList<TokenInfo>>.Success([Info]));

    /// <summary>With a PIN the session logs in first; a wrong PIN fails the open.</summary>
    public async Task<Result<ITokenSession>> OpenSessionAsync(string tokenId, string? pin = null, CancellationToken ct = default)
    {
        if (tokenId != DemoToken.Serial)
        {
            return Result<ITokenSession>.Failure(ApiError.NotFound("token_not_found"));
        }

        var session = new DemoTokenSession(_token, Info);
        if (pin is not null && await session.LoginAsync(pin, ct).ConfigureAwait(false) is { IsFailure: true } login)
        {
            return Result<ITokenSession>.Failure(login.Error);
        }

        return Result<ITokenSession>.Success(session);
    }

    public Task<Result> InitializeTokenAsync(string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default)
        => DemoAwareTokenRegistry.Refused();

    public Task<Result> UnlockUserPinAsync(string tokenId, string soPin, string newUserPin, CancellationToken ct = default)
        => DemoAwareTokenRegistry.Refused();

    public Task<Result> ChangeSoPinAsync(string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default)
        => DemoAwareTokenRegistry.Refused();

    public Task<Result<BiometricEnrollOutcome>> EnrollFingerprintAsync(string tokenId, string userPin, CancellationToken ct = default)
        => Task.FromResult(Result<BiometricEnrollOutcome>.Failure(ApiError.Forbidden("demo_mode")));
}
