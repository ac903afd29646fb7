/*
 * Wraps a real token registry and answers from a single demo provider whenever DemoMode is active
 * at call time. Each member checks the flag on every call, so switching demo mode takes effect on
 * the next call without rebuilding the registry. In demo mode, discovery lists only the demo
 * card's tokens and opening works only for the demo provider id. Card initialisation and PIN
 * administration are refused with a forbidden demo_mode error, which DemoTokenSession also reuses
 * for its own refusals.
 */
using System.Security.Cryptography;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Primitives;

namespace velsaRa.Infrastructure.Demo;

/// <summary>
/// Routes token calls to the demo card while demo mode is active and to the real
/// providers otherwise, so nothing above needs to know a card is a demo one.
/// </summary>
public sealed partial class DemoAwareTokenRegistry : ITokenRegistry
{
    private readonly ITokenRegistry _real;

    public DemoAwareTokenRegistry(ITokenRegistry real, DemoToken token)
    {
        _real = real;
        _demo = new DemoTokenProvider(token);
    }

    public IReadOnlyList<ICryptoTokenProvider> Providers
    {
        get
        {
            if (!DemoMode.IsActive)
            {
                return _real.Providers;
            }

            // In demo mode the real providers are hidden entirely, so callers enumerating
            // providers find only the demo card.
            ICryptoTokenProvider[] providers = [_demo];
            return providers;
        }
    }

    public async Task<Result<IReadOnlyList<DiscoveredToken>>> DiscoverAllAsync(CancellationToken ct = default)
    {
        if (!DemoMode.IsActive)
        {
            return await _real.DiscoverAllAsync(ct).ConfigureAwait(false);
        }

        var found = await _demo.ListTokensAsync(ct).ConfigureAwait(false);
        // Each listed demo token is paired with the demo provider, so a later OpenAsync with that
        // provider's id reaches the demo session.
        return Result<IReadOnlyList<DiscoveredToken>>.Success(found.Value!.Select(t => new DiscoveredToken(_demo, t)).ToList());
    }

    /// <summary>
    /// In demo mode, any provider id other than the demo one gets token_not_found rather than
    /// falling through to the real registry.
    /// </summary>
    public Task<Result<ITokenSession>> OpenAsync(string providerId, string tokenId, string? pin = null, CancellationToken ct = default) =>
        !DemoMode.IsActive
            ? _real.OpenAsync(providerId, tokenId, pin, ct)
            : providerId == _demo.Id
                ? _demo.OpenSessionAsync(tokenId, pin, ct)
                : Task.FromResult(Result<ITokenSession>.Failure(ApiError.NotFound("token_not_found")));

    // In demo mode no card can be reset or have its PINs administered.
    public Task<Result> InitializeTokenAsync(string providerId, string tokenId,
        string soPin, string label, string newUserPin, CancellationToken ct = default) =>
        !DemoMode.IsActive
            ? _real.InitializeTokenAsync(providerId, tokenId, soPin, label, newUserPin, ct)
            : Refused();

    public Task<Result> UnlockUserPinAsync(string providerId, string tokenId,
        string soPin, string newUserPin, CancellationToken ct = default) =>
        !DemoMode.IsActive
            ? _real.UnlockUserPinAsync(providerId, tokenId, soPin, newUserPin, ct)
            : Refused();

    public Task<Result> ChangeSoPinAsync(string providerId, string tokenId,
        string oldSoPin, string newSoPin, CancellationToken ct = default) =>
        !DemoMode.IsActive
            ? _real.ChangeSoPinAsync(providerId, tokenId, oldSoPin, newSoPin, ct)
            : Refused();

    /// <summary>
    /// Shared with DemoTokenSession so both classes refuse with the same forbidden demo_mode error.
    /// </summary>
    internal static Task<Result> Refused() =>
        Task.FromResult(Result.Failure(ApiError.Forbidden("demo_mode")));

    private DiscoveredToken Wrap(Domain.Tokens.TokenInfo t) => new(_demo, t);
}
