namespace velsaRa.Infrastructure.Tokens;

using Application.Abstractions;
using Application.Configuration;

using Microsoft.Extensions.Logging;

using velsaRa.Infrastructure.Tokens.OpenSc;
using velsaRa.Infrastructure.Tokens.Pkcs11;

/// <summary>Collects the PKCS#11 modules to load (the bundled OpenSC plus the configured modules) and creates a provider for each; a module listed twice is used once.</summary>
public static class TokenModules
{
    /// <summary>The ordered, distinct module list: the bundled OpenSC first, then the configured PKCS#11 modules.</summary>
    public static IReadOnlyList<string> Resolve(OpenScBundle bundle, TokenOptions options)
    {
        ArgumentNullException.ThrowIfNull(bundle);
        ArgumentNullException.ThrowIfNull(options);

        var paths = new List<string>();
        // With PKCS#11 disabled the list is empty, so no providers are created.
        if (!options.EnablePkcs11) return paths;

        // OpenSC is only ever loaded from the bundled copy; other OpenSC modules are skipped.
        var bundled = Path.GetFullPath(bundle.ModulePath);
        // The bundled module is included only when its file is actually present, and it always
        // comes first.
        if (File.Exists(bundled)) paths.Add(bundled);
        foreach (var path in Pkcs11TokenProvider.ResolveAllModulePaths(options))
        {
            if (IsOpenSc(path)) continue;                      // never the system's copy — the bundled one only
            // Duplicates are compared case-insensitively, so two spellings of the same path load
            // once. The first occurrence keeps its position.
            if (paths.Contains(path, StringComparer.OrdinalIgnoreCase)) continue;
            paths.Add(path);
        }

        return paths;
    }

    /// <summary>The module → provider mapping: the bundled module gets the bundled OpenSC provider, every other module a plain PKCS#11 provider.</summary>
    public static IReadOnlyList<ICryptoTokenProvider> CreateProviders(OpenScBundle bundle, TokenOptions options, ILoggerFactory loggers)
    {
        ArgumentNullException.ThrowIfNull(loggers);
        // This must be normalised exactly as in Resolve, or the bundled path would not match and
        // would get a plain provider.
        var bundled = Path.GetFullPath(bundle.ModulePath);
        var logger = loggers.CreateLogger<Pkcs11TokenProvider>();
        return Resolve(bundle, options).Select<string, ICryptoTokenProvider>(path =>
            string.Equals(path, bundled, StringComparison.OrdinalIgnoreCase)
                ? new BundledOpenScTokenProvider(bundle, logger)
                : new Pkcs11TokenProvider(path, logger)).ToList();
    }

    /// <summary>The module path a provider loads, or null for other providers.</summary>
    public static string? ModulePathOf(ICryptoTokenProvider provider) => provider switch
    {
        BundledOpenScTokenProvider b => Path.GetFullPath(b.ModulePath),
        Pkcs11TokenProvider p => p.ModulePath,
        _ => null,
    };

    /// <summary>Does the module's file name start with "opensc"?</summary>
    private static bool IsOpenSc(string path) => Path.GetFileName(path).StartsWith("opensc", StringComparison.OrdinalIgnoreCase);
}
