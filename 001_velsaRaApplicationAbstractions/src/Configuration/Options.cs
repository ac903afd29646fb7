namespace velsaRa.Application.Configuration;

/// <summary>The application settings (section "velsaRa").</summary>
public sealed class velsaRaOptions
{
    public const string SectionName = "velsaRa";

    public BackendOptions Backend { get; set; } = new();
}

/// <summary>The eID portal the client talks to.</summary>
public sealed class BackendOptions
{
    /// <summary>The portal's base address, e.g. https://portal.example.</summary>
    public string BaseUrl { get; set; } = string.Empty;
}

/// <summary>Token settings (section "Tokens").</summary>
public sealed class TokenOptions
{
    public const string SectionName = "Tokens";

    /// <summary>Whether PKCS#11 modules are loaded at all.</summary>
    public bool EnablePkcs11 { get; set; } = true;

    /// <summary>Further PKCS#11 module files to load, besides the bundled OpenSC.</summary>
    public List<string> ModulePaths { get; set; } = [];
}

/// <summary>The rule for an operator-entered portal address.</summary>
public static class PortalServerAddress
{
    /// <summary>An absolute http or https address with a host, and no query, fragment or user info.</summary>
    public static bool IsValid(string? value) =>
        !string.IsNullOrWhiteSpace(value)
        && Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
        && uri.Host.Length > 0
        && uri.Query.Length == 0 && uri.Fragment.Length == 0 && uri.UserInfo.Length == 0;
}
