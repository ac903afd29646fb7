/*
 * Immutable PIN and PUK retry counts; either may be null.
 */
namespace velsaRa.Domain.Tokens.Eid
{
    public sealed record EidPinRetries(
        int? Pin, int? Puk
    );
}
