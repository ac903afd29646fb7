/*
 * Tests for the eID token state rules: how EidCertState.Of ranks a token's certificates, how
 * TokenIssueScope.Resolve picks an issuing scope from certificate, issuer and organization-list
 * inputs, and how EidTokenSnapshot lists tokens and cards and matches a slot description to a
 * reader. Certificate fixtures come from short string specs decoded inline, and token specs go
 * through Token from the statically imported EidKeyPolicyTests. Every date is measured from the
 * fixed Now, so expiry results never depend on the clock.
 */
using velsaRa.Domain.Tokens.Eid;
using static velsaRa.Tests.Domain.EidKeyPolicyTests;

namespace velsaRa.Tests.Domain;

public class EidTokenStateTests
{
    /// <summary>
    /// Fixed instant, so the daysLeft offsets in Cert give the same valid or expired certificates
    /// on every run.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 6, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds a certificate issued a year before Now that expires daysLeft days after it; a
    /// negative daysLeft, as -1 in the specs, makes it already expired.
    /// </summary>
    static EidTokenCertificate Cert(byte[] id, int daysLeft, bool revoked = false) =>
        new(id, [1], "CN=x", "01", Now.AddYears(-1), Now.AddDays(daysLeft), null, null, null, null, "CN=ca", revoked);

    [Theory]
    [InlineData("", "", EidCertStateKind.None)]
    [InlineData("pc", "", EidCertStateKind.None)]               // certificates on the token but none parsed
    [InlineData("pc", "a+", EidCertStateKind.None)]             // one role missing
    [InlineData("pc", "a- s+", EidCertStateKind.Expired)]
    [InlineData("pc", "a- ", EidCertStateKind.Expired)]         // expiry outranks the missing role
    [InlineData("pc", "a+ s+!", EidCertStateKind.Revoked)]
    [InlineData("pc", "a+ s+", EidCertStateKind.Valid)]
    [InlineData("sc", "A+ S+", EidCertStateKind.Valid)]         // certificates under the staged ids
    public void Of_orders_revoked_expired_and_missing(string spec, string certs, EidCertStateKind kind)
    {
        // Each space-separated spec is a letter, then + or -, then an optional '!'. An uppercase
        // letter picks the staged key ids and a lowercase one the primary ids; a or A means the
        // auth id and anything else the sign id; '+' gives 30 days left, '-' expired by a day, and
        // '!' revoked. So "a+ s+!" gives a valid auth and a revoked sign certificate under the
        // primary ids.
        var list = certs.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(c =>
        {
            var set = char.IsUpper(c[0]) ? EidKeyPolicy.Staged : EidKeyPolicy.Primary;
            var id = char.ToLower(c[0]) == 'a' ? set.Auth : set.Sign;
            return Cert(id, c[1] == '+' ? 30 : -1, c.EndsWith('!'));
        }).ToList();
        // revocationKnown is true here, so the Unknown kind never comes up; the next test covers
        // that case.
        Assert.Equal(kind, EidCertState.Of(Token(spec), list, revocationKnown: true, Now).Kind);
    }

    [Fact]
    public void Valid_pair_reports_the_earliest_expiry_and_unknown_without_revocation()
    {
        // Auth expires in 40 days and sign in 10, so the expected date is Now plus 10 days, the
        // earlier of the two.
        var certs = new[] { Cert(EidKeyPolicy.Primary.Auth, 40), Cert(EidKeyPolicy.Primary.Sign, 10) };
        var state = EidCertState.Of(Token("pc"), certs, revocationKnown: false, Now);
        Assert.Equal(new EidCertState(EidCertStateKind.Unknown, Now.AddDays(10)), state);
    }

    [Theory]
    [InlineData(false, "none", null, false, false, TokenIssueScopeKind.Choose)]
    [InlineData(true, null, null, false, true, TokenIssueScopeKind.Pending)]
    [InlineData(true, null, null, false, false, TokenIssueScopeKind.Personnel)]
    [InlineData(true, "", null, true, false, TokenIssueScopeKind.Locked)]          // personal issuer: no org checks
    [InlineData(true, "E1", "E1", true, false, TokenIssueScopeKind.ListFailed)]    // failure outranks a loaded list
    [InlineData(true, "E1", null, false, false, TokenIssueScopeKind.Waiting)]
    [InlineData(true, "E1", "E2", false, false, TokenIssueScopeKind.OrgNotRepresented)]
    [InlineData(true, "E1", "E1", false, false, TokenIssueScopeKind.Locked)]
    public void Issue_scope(bool hasCerts, string? issuerEtsi, string? representable, bool failed, bool caPending, TokenIssueScopeKind kind)
    {
        // Maps the issuerEtsi column: null or "none" means no issuer, empty means the personal
        // issuer, and any other text means an organization issuer with that ETSI code.
        TokenIssuer? issuer = issuerEtsi switch
        {
            null or "none" => null,
            "" => TokenIssuer.Personal,
            _ => TokenIssuer.For(new TokenOrganization(issuerEtsi, "Org")),
        };
        // A null representable column stands for an organization list that has not loaded, which
        // the Waiting row relies on; otherwise it is a one-entry set.
        IReadOnlySet<string>? set = representable is null ? null : new HashSet<string> { representable };
        var scope = TokenIssueScope.Resolve(hasCerts, issuer, set, failed, caPending);
        Assert.Equal(kind, scope.Kind);
        // Only the OrgNotRepresented kind is expected to carry the organization it refers to.
        if (kind == TokenIssueScopeKind.OrgNotRepresented) Assert.Equal("E1", scope.Organization!.Etsi);
    }

    static readonly byte[] Atr = [0x3B, 0x9F, 0x95, 0x81, 0x31, 0xFE, 0x9F, 0x00, 0x66, 0x46, 0x53, 0x05,
        0x40, 0x31, 0x18, 0x71, 0xDF, 0x00, 0x00, 0x03, 0x90, 0x00, 0xF9];

    /// <summary>
    /// Token info whose serial and slot description vary per row; the other arguments are fixed
    /// filler.
    /// </summary>
    static EidTokenInfo Info(string serial, string slot) => new("L", "M", "Mo", serial, 0x408, 4, 16, slot);

    [Theory]
    [InlineData("R1", false, "t:S1 r:R2")]   // R2 is an ePass2003 no token names; R3 is another card
    [InlineData("R1", true, "t:S1 f:V1")]    // the vendor token on R2 makes it foreign, not blank
    [InlineData("", true, "t:S1")]           // token's reader unknown: no card counts as unbound
    public void Snapshot_entries_list_tokens_blank_cards_then_foreign(string slot, bool vendor, string expected)
    {
        // R1 and R2 carry the same Atr and R3 carries a different two-byte one. In the first two
        // rows the token's slot names R1, so R1 is taken by token S1; R2 then shows up as the
        // blank card r:R2, and R3 is never listed.
        var snap = new EidTokenSnapshot([Info("S1", slot)], new Dictionary<string, IReadOnlyList<EidTokenObject>>(),
            [new EidCard("R1", Atr), new EidCard("R2", Atr), new EidCard("R3", [0x3B, 0x00])]);
        // V1 on R2 turns that card into the foreign entry f:V1, and V2 on R3 adds nothing. Serial
        // s1 differs from S1 only in case and is expected to count as the token already listed,
        // not as a new foreign entry.
        if (vendor)
            snap = snap.WithVendorTokens([
                new EidVendorToken("R2", "V", "Vendor", "M", "V1", true, []),
                new EidVendorToken("R3", "V", "Vendor", "M", "V2", true, []),
                new EidVendorToken("R2", "V", "Vendor", "M", "s1", true, []),   // the own token seen again
            ]);
        // Entry ids carry the prefix t: for tokens, r: for blank cards and f: for foreign vendor
        // tokens, and they appear in that order.
        Assert.Equal(expected, string.Join(' ', snap.Entries.Select(e => e.Id)));
    }

    /// <summary>
    /// ReaderName is expected to trim trailing spaces and NULs before matching against the known
    /// reader names; a slot text that matches no reader, or an empty one, gives null.
    /// </summary>
    [Theory]
    [InlineData("Reader A   \0\0", "Reader A")]
    [InlineData("Reader", null)]
    [InlineData("", null)]
    public void Slot_description_names_a_reader(string slot, string? reader)
        => Assert.Equal(reader, EidTokenSnapshot.ReaderName(slot, ["Reader A", "Reader B"]));
}
