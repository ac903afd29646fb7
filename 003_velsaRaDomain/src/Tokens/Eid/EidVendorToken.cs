/*
 * Immutable token record; record equality compares Certificates by list reference, not byte
 * contents.
 */
using System.Collections.Generic;

namespace velsaRa.Domain.Tokens.Eid
{
    public sealed record EidVendorToken(
        string SlotDescription,
        string Label,
        string Manufacturer,
        string Model,
        string Serial,
        bool IsInitialized,
        IReadOnlyList<byte[]> Certificates
    );
}
