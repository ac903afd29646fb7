/*
 * Immutable status of a digest signing request, with optional signature and signer certificate
 * bytes.
 */
namespace velsaRa.Domain.Pades
{
    public sealed record DigestSignStatus(DigestSignState State, string EndResult, byte[]? Signature = null, string? SignatureAlgorithm = null, byte[]? SignerCert = null)
    {
        /// <summary>
        /// Any state other than Pending counts as terminal.
        /// </summary>
        public bool IsTerminal => State != DigestSignState.Pending;
    }
}
