using System;
using System.Collections.Generic;

namespace velsaRa.Domain.Pades;

/// <summary>
/// Every input to <c>IEidPades.Prepare</c> — the host's
/// orchestration state, never PDF bytes.
/// </summary>
public sealed record PadesPrepareOptions(
    byte[]                  SignerCert,
    string                  FileName,
    string?                 SignerName           = null,
    string?                 Reason               = null,
    string?                 ClaimedRole          = null,
    bool                    VerifyPage           = true,
    string                  Lang                 = "mn",
    IReadOnlyList<byte[]>?  Chain                = null,
    DateTimeOffset?         SigningTime          = null,
    string?                 DocId                = null,
    PadesAppearance?        Appearance           = null,
    string?                 VerifyPagePosition   = null);
