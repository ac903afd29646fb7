/*
 * Routes token operations to the module providers by provider id and gathers the tokens of every
 * available provider. Each operation looks up its provider with Find and forwards the call
 * unchanged; an unknown id answers token_not_found without touching any module.
 */
namespace velsaRa.Infrastructure.Tokens;

using Application.Abstractions;

using Microsoft.Extensions.Logging;

using velsaRa.Domain.Primitives;

/// <summary>The token registry over the providers of the loaded modules (<see cref="TokenModuleProviders"/>).</summary>
public sealed class TokenRegistry : ITokenRegistry
{
    private readonly TokenModuleProviders _modules;
    private readonly ILogger<TokenRegistry> _logger;

    public TokenRegistry(TokenModuleProviders modules, ILogger<TokenRegistry> logger)
    {
        _modules = modules;
        _logger = logger;
    }

    public IReadOnlyList<ICryptoTokenProvider> Providers => _modules.All;

    /// <summary>Every available provider's tokens; a provider that fails to list is left out.</summary>
    public async Task<Result<IReadOnlyList<DiscoveredToken>>> DiscoverAllAsync(CancellationToken ct = default)
    {
        var found = new List<DiscoveredToken>();
        // IsAvailable may load a module on first read; providers are visited one after another in
        // the order TokenModuleProviders gives.
        foreach (var provider in _modules.All.Where(p => p.IsAvailable))
        {
            var tokens = await provider.ListTokensAsync(ct).ConfigureAwait(false);
            if (tokens.IsFailure)
            {
                // A listing failure is logged and skipped, so the result is always a success and
                // is an empty list when no provider lists anything.
                _logger.LogInformation("Provider {Provider} not listed: {Error}", provider.Id, tokens.Error.Message);
                continue;
            }
            // Each token is paired with its provider so callers can later open it by provider id
            // and token id.
            found.AddRange(tokens.Value.Select(t => new DiscoveredToken(provider, t)));
        }
        return Result<IReadOnlyList<DiscoveredToken>>.Success(found);
    }

    public Task<Result<ITokenSession>> OpenAsync(string providerId, string tokenId, string? pin = null, CancellationToken ct = default)
        => Find(providerId) is { } p ? p.OpenSessionAsync(tokenId, pin, ct) : NotFound<ITokenSession>();

    public Task<Result> InitializeTokenAsync(string providerId, string tokenId, string soPin, string label, string newUserPin, CancellationToken ct = default)
        => Find(providerId) is { } p ? p.InitializeTokenAsync(tokenId, soPin, label, newUserPin, ct) : Missing();

    public Task<Result> UnlockUserPinAsync(string providerId, string tokenId, string soPin, string newUserPin, CancellationToken ct = default)
        => Find(providerId) is { } p ? p.UnlockUserPinAsync(tokenId, soPin, newUserPin, ct) : Missing();

    public Task<Result> ChangeSoPinAsync(string providerId, string tokenId, string oldSoPin, string newSoPin, CancellationToken ct = default)
        => Find(providerId) is { } p ? p.ChangeSoPinAsync(tokenId, oldSoPin, newSoPin, ct) : Missing();

    /// <summary>
    /// The first provider with a matching id wins; ids are compared ordinally and case-sensitively.
    /// </summary>
    private ICryptoTokenProvider? Find(string providerId) => _modules.All.FirstOrDefault(p => p.Id == providerId);

    /// <summary>
    /// Missing and NotFound give the same token_not_found error, one for the plain result and one
    /// for the typed result.
    /// </summary>
    private static Task<Result> Missing() => Task.FromResult(Result.Failure(ApiError.NotFound("token_not_found")));

    private static Task<Result<T>> NotFound<T>() => Task.FromResult(Result<T>.Failure(ApiError.NotFound("token_not_found")));
}
