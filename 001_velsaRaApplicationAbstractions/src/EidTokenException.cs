namespace velsaRa.Application.Abstractions;

/// <summary>
/// A failed eID token operation, with its <see cref="EidTokenError"/> and whatever the failing
/// layer knew: the PKCS#11 return value, a helper tool's exit code and output, and the PIN or PUK
/// tries left.
/// </summary>
public sealed class EidTokenException : Exception
{
    public EidTokenException(
        EidTokenError error,
        string? message = null,
        ulong? rv = null,
        Exception? innerException = null,
        int? exitCode = null,
        string? output = null,
        int? triesLeft = null)
        : base(message ?? error.ToString(), innerException)
    {
        Error = error;
        ReturnValue = rv;
        ExitCode = exitCode;
        Output = output;
        TriesLeft = triesLeft;
    }

    public EidTokenError Error { get; }

    /// <summary>The PKCS#11 return value (CKR_*), when the failure came from the module.</summary>
    public ulong? ReturnValue { get; }

    /// <summary>The exit code of a provisioning helper.</summary>
    public int? ExitCode { get; }

    /// <summary>What a provisioning helper printed.</summary>
    public string? Output { get; }

    /// <summary>The PIN or PUK tries left after a wrong entry.</summary>
    public int? TriesLeft { get; }
}
