namespace velsaRa.Infrastructure.Tokens;

using Application.Abstractions;

/// <summary>Carries the token providers created from the loaded modules.</summary>
public sealed record TokenModuleProviders(IReadOnlyList<ICryptoTokenProvider> All);
