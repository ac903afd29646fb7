namespace velsaRa.Domain.Tokens.Eid;

public sealed record TokenIssuer(TokenOrganization Organization)
{
    /// <summary>
    /// A null organization marks a personal issuer; IsPersonal relies on this.
    /// </summary>
    public static readonly TokenIssuer Personal = new((TokenOrganization)null);

    public bool IsPersonal => this.Organization == null;

    public static TokenIssuer For(TokenOrganization org) => new(org);
}
