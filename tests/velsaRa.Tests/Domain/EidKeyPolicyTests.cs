using velsaRa.Domain.Tokens.Eid;
using static velsaRa.Domain.Tokens.Eid.EidKeyPolicy;

namespace velsaRa.Tests.Domain;

public class EidKeyPolicyTests
{
    internal static EidTokenObject Obj(EidObjectKind kind, byte[] id) => new(kind, id, "x", "EC", null);

    /// <summary>Objects from a compact spec: "pc" = primary certs+keys, "pk" = primary keys only, "sc"/"sk" the same for staged, "pa" = primary auth cert+key only.</summary>
    internal static List<EidTokenObject> Token(string spec)
    {
        var list = new List<EidTokenObject>();
        foreach (var part in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var set = part[0] == 'p' ? Primary : Staged;
            var ids = part[1] == 'a' ? new[] { set.Auth } : set.Ids.ToArray();
            foreach (var id in ids)
            {
                list.Add(Obj(EidObjectKind.PrivateKey, id));
                if (part[1] is 'c' or 'a') list.Add(Obj(EidObjectKind.Certificate, id));
            }
        }
        return list;
    }

    [Theory]
    [InlineData("", false, 2, false)]         // blank token: first issuance into the primary ids
    [InlineData("pk", false, 0, false)]       // interrupted first issuance: keys kept
    [InlineData("pc", true, 2, true)]         // renewal: new pair staged beside the certified one
    [InlineData("pc sk", true, 0, true)]      // interrupted renewal: staged keys kept
    [InlineData("pa", true, 2, true)]         // one primary certificate is enough to stage
    [InlineData("sc", false, 2, true)]        // rename after a renewal failed: back into the primary ids
    public void Plan_picks_the_free_set_and_keeps_existing_keys(string spec, bool staged, int generate, bool renewal)
    {
        var plan = Plan(Token(spec));
        Assert.Equal(staged, plan.IsStaged);
        Assert.Equal(staged ? Staged : Primary, plan.Keys);
        Assert.Equal(generate, plan.Generate.Count);
        Assert.Equal(renewal, plan.Renewal);
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("pa", null)]
    [InlineData("pk", null)]
    [InlineData("pc", "p")]
    [InlineData("sc", "s")]
    [InlineData("pc sc", "p")]
    public void CertifiedSet_needs_both_certificates(string spec, string? expected)
        => Assert.Equal(expected switch { "p" => Primary, "s" => Staged, _ => null }, CertifiedSet(Token(spec)));

    [Fact]
    public void KeyId_prefers_the_primary_certificate_and_ignores_bare_keys()
    {
        Assert.Equal(Primary.Sign, KeyId(EidKeyRole.Sign, Token("pc sc")));
        Assert.Equal(Staged.Auth, KeyId(EidKeyRole.Auth, Token("pk sc")));
        Assert.Null(KeyId(EidKeyRole.Sign, Token("pa sk")));
    }

    [Fact]
    public void Sets_compare_by_bytes_and_obsolete_ids_are_the_other_set()
    {
        Assert.Equal(Staged, new EidKeySet([.. Staged.Auth], [.. Staged.Sign]));
        Assert.NotEqual(Primary, Staged);
        Assert.Equal(Staged.Ids, ObsoleteIds(new EidKeySet([.. Primary.Auth], [.. Primary.Sign])));
        Assert.Equal(Primary.Ids, ObsoleteIds(Staged));
    }
}
