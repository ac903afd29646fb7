using System.Text.Json;

namespace velsaRa.Domain.Tokens.Eid;

public sealed record PersonName(string Surname = null, string GivenName = null)
{
    public static PersonName FromPortalPollName(string name)
    {
        // Splits on any whitespace; the first word is the surname and the rest form the given
        // name. Fewer than two words gives an empty name.
        string[] parts = (name ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length >= 2 ? new PersonName(parts[0], string.Join(' ', parts.Skip(1))) : new PersonName();
    }
}
