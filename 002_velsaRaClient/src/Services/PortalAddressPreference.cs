namespace velsaRa.Client.Services;

/// <summary>
/// Operator preference: the Portal server address, per install (<see cref="PreferenceStore"/>).
/// </summary>
internal static class PortalAddressPreference
{
    private const string Key = "api.baseUrl";

    /// <summary>The override without a trailing slash, or null when it is absent or not a valid address.</summary>
    public static string? Read()
    {
        var value = PreferenceStore.Read(Key);
        if (!IsValid(value))
        {
            return null;
        }

        var trimmed = value!.TrimEnd('/');

        // An old install may carry the retired host; replace it with the current one.
        if (string.Equals(trimmed, "https://ca.portal.example", StringComparison.OrdinalIgnoreCase))
        {
            // The new host is written back so later reads skip this branch. It is still returned
            // if the write is dropped.
            PreferenceStore.Write(Key, "https://portal.example");
            return "https://portal.example";
        }

        return trimmed;
    }

    /// <summary>Whether the value is an acceptable portal server address.</summary>
    public static bool IsValid(string? value) => velsaRa.Application.Configuration.PortalServerAddress.IsValid(value);

    /// <summary>Saves; empty/whitespace clears the override. False when a non-empty value isn't a valid address.</summary>
    public static bool Save(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            // Clearing stores an empty string because the store has no delete.
            PreferenceStore.Write(Key, string.Empty);
            return true;
        }

        if (!IsValid(value))
        {
            return false;
        }

        PreferenceStore.Write(Key, value.Trim().TrimEnd('/'));
        return true;
    }
}
