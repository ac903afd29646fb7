namespace velsaRa.Domain.Org;

/// <summary>The person's role in an organization; the numbers are the picker's indexes.</summary>
public enum OrgRole
{
    Member = 0,
    Admin = 1,
}

/// <summary>An organization the signed-in person belongs to; <see cref="Etsi"/> is its registration number (may be missing).</summary>
public sealed record OrgListItem(string? Etsi, string Name, OrgRole Role = OrgRole.Member);
