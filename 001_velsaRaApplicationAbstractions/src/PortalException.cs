/*
 * Carries a portal failure as a status, an error code and an optional retry delay, and IsTransient
 * classifies the failure from the status.
 */
namespace velsaRa.Application.Abstractions;

public sealed class PortalException : Exception
{
    public PortalException(int status, string code, TimeSpan? retryAfter = null) : base(code)
    {
        Status = status;
        Code = code;
        RetryAfter = retryAfter;
    }

    public PortalException() : this(0, "unknown") { }

    public PortalException(string message) : this(0, message) { }

    /// <summary>
    /// This constructor leaves Status at 0, so IsTransient is true and RetryAfter is null.
    /// </summary>
    public PortalException(string message, Exception innerException) : base(message, innerException)
    {
        Code = message;
    }

    public int Status { get; }
    public string Code { get; }
    public TimeSpan? RetryAfter { get; }
    /// <summary>
    /// For example, status 429 or 503 is transient and 404 is not.
    /// </summary>
    public bool IsTransient => Status == 0 || Status == 429 || Status >= 500;
}

public sealed record EsignSoftwareIdentity(byte[] CertDer, string Serial, byte[] KeyId, EsignCertOption Option);
