/*
 * Holds one status report for a token certificate as four strings. From them it derives whether
 * issuance succeeded, whether polling can stop, and which failure code to report.
 */
namespace velsaRa.Domain.Tokens.Eid;

public sealed record TokenCertStatus
{
    public string State { get; init; }
    public string EndResult { get; init; }
    public string CertificateStatus { get; init; }
    public string ErrorCode { get; init; }

    public TokenCertStatus(string State, string EndResult, string CertificateStatus, string ErrorCode)
    {
        this.State = State;
        this.EndResult = EndResult;
        this.CertificateStatus = CertificateStatus;
        this.ErrorCode = ErrorCode;
    }

    public bool IsIssued => this.CertificateStatus == "ISSUED";

    /// <summary>
    /// A COMPLETE state whose EndResult is null or OK does not end polling on its own, so only the
    /// certificate status can make it terminal.
    /// </summary>
    public bool IsTerminal =>
        this.CertificateStatus is "ISSUED" or "FAILED" or "EXPIRED" ||
        (this.State == "COMPLETE" && this.EndResult is not null and not "OK");

    public string FailureCode
    {
        get
        {
            // Falls back in order: ErrorCode, then an EndResult other than OK, then the
            // certificate status, where EXPIRED maps to TIMEOUT and anything else, including null,
            // maps to ISSUANCE_FAILED.
            if (!string.IsNullOrEmpty(this.ErrorCode))
            {
                return this.ErrorCode;
            }

            if (!string.IsNullOrEmpty(this.EndResult) && this.EndResult != "OK")
            {
                return this.EndResult;
            }

            return this.CertificateStatus == "EXPIRED" ? "TIMEOUT" : "ISSUANCE_FAILED";
        }
    }

    public void Deconstruct(out string State, out string EndResult, out string CertificateStatus, out string ErrorCode)
    {
        State = this.State;
        EndResult = this.EndResult;
        CertificateStatus = this.CertificateStatus;
        ErrorCode = this.ErrorCode;
    }
}
