/*
 * Serves five profile-side interfaces from one instance. Each method is a GET on a portal session
 * route, made through the shared PortalJson helper and the injected HttpClient. Only the profile
 * is kept: it is stored in the session identity cache on the first successful fetch and served
 * from there until the cache is cleared. The list routes answer with a wrapper object, which the
 * private records describe, and the methods unwrap it, passing a failure's error through
 * unchanged.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Certificates;
using velsaRa.Domain.Guardian;
using velsaRa.Domain.Org;
using velsaRa.Domain.Primitives;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// The signed-in person's data from the portal's session routes: profile, certificates,
/// organizations, the guardian's children and the dashboard figures.
/// </summary>
public sealed class PortalProfileServices :
    IUserProfileService, ICitizenCertificateService, IOrgService, IGuardianService, IDashboardService
{
    /// <summary>
    /// Typed client from the portal pipeline, so the base address, cookies and Bearer header are
    /// added outside this class.
    /// </summary>
    private readonly HttpClient _http;
    private readonly SessionIdentityCache _identity;

    public PortalProfileServices(HttpClient http, SessionIdentityCache identity)
    {
        _http = http;
        _identity = identity;
    }

    /// <summary>Fetched once per session; the cache is cleared on sign-out and on expiry.</summary>
    public async Task<Result<UserProfile>> GetMeAsync(CancellationToken ct = default)
    {
        // Only a successful fetch is stored, so a failed one is tried again on the next call
        // rather than remembered.
        if (_identity.Profile is { } cached) return Result<UserProfile>.Success(cached);
        var me = await PortalJson.GetAsync<UserProfile>(_http, "/api/v1/profile/me", ct).ConfigureAwait(false);
        if (me.IsSuccess) _identity.Profile = me.Value;
        return me;
    }

    public Task<Result<CitizenCertificateList>> ListAsync(CancellationToken ct = default) =>
        PortalJson.GetAsync<CitizenCertificateList>(_http, "/api/v1/profile/certificates", ct);

    public async Task<Result<IReadOnlyList<OrgListItem>>> ListAsync(string lang, CancellationToken ct = default)
    {
        // The language goes in escaped, so a value with & or spaces stays one query parameter.
        var list = await PortalJson.GetAsync<OrgList>(_http, $"/api/v1/profile/organizations?lang={Uri.EscapeDataString(lang)}", ct)
            .ConfigureAwait(false);
        return list.IsSuccess
            ? Result<IReadOnlyList<OrgListItem>>.Success(list.Value.Organizations)
            : Result<IReadOnlyList<OrgListItem>>.Failure(list.Error);
    }

    public async Task<Result<IReadOnlyList<GuardianChild>>> ListChildrenAsync(CancellationToken ct = default)
    {
        var list = await PortalJson.GetAsync<ChildList>(_http, "/api/v1/profile/children", ct).ConfigureAwait(false);
        return list.IsSuccess
            ? Result<IReadOnlyList<GuardianChild>>.Success(list.Value.Children)
            : Result<IReadOnlyList<GuardianChild>>.Failure(list.Error);
    }

    public Task<Result<DashboardSummary>> GetAsync(CancellationToken ct = default) =>
        PortalJson.GetAsync<DashboardSummary>(_http, "/api/v1/profile/dashboard", ct);

    private sealed record OrgList(IReadOnlyList<OrgListItem> Organizations);

    private sealed record ChildList(IReadOnlyList<GuardianChild> Children);
}
