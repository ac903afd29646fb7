using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.Services
{
    /// <summary>
    /// Certificate issuance states; Supersede and Approve are pauses between Running and Done.
    /// </summary>
    public enum IssueStateKind { Idle, Running, Supersede, Approve, Done, Failed }

    /// <summary>
    /// Issuance steps in order, from key creation to writing on the token.
    /// </summary>
    public enum IssueStep { Key, Csr, Send, Approve, Write }

    public enum ExtrasLoad { Loading, Loaded, Failed }
}
