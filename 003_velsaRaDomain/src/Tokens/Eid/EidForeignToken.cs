/*
 * Immutable record describing a reader's token and its certificates as raw byte arrays.
 */
using System.Collections.Generic;

namespace velsaRa.Domain.Tokens.Eid
{
    public sealed record EidForeignToken(
        string ReaderName,
        string Label,
        string Manufacturer,
        string Model,
        string Serial,
        IReadOnlyList<byte[]> Certificates
    );
}
