using System.Net;

namespace velsaRa.Infrastructure.Auth;

/// <summary>Mark every cookie the container knows as expired, so the next request cannot ride them.</summary>
internal static class PortalCookies
{
    public static void Expire(CookieContainer cookies)
    {
        // Expiring rather than removing keeps the container's entries but stops them from being
        // sent on later requests.
        foreach (Cookie c in cookies.GetAllCookies())
        {
            c.Expired = true;
        }
    }
}
