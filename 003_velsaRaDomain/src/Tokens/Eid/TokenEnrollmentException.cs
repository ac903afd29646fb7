/*
 * Represents a failed token enrollment, tagged with a TokenEnrollmentFailure kind and optional
 * details. Refusal maps a server code to an exception. For a limit refusal it also reads the
 * limit, the holder kind and an organization identifier from an optional JSON body. Codes it does
 * not know yield null, which leaves the caller to handle them. IsRefusal groups the three kinds
 * that Refusal produces.
 */
using System.Text.Json;

namespace velsaRa.Domain.Tokens.Eid;

public sealed class TokenEnrollmentException : Exception
{
    public TokenEnrollmentFailure Failure { get; }
    public string Code { get; }
    public int? Limit { get; }
    public string Organization { get; }
    public bool? Personal { get; }
    public bool IsRefusal => this.Failure is TokenEnrollmentFailure.LimitReached or TokenEnrollmentFailure.TokenInUse or TokenEnrollmentFailure.ScopeChange;

    /// <summary>
    /// The message is the code when one is given, else the failure name, such as LimitReached,
    /// while Code itself stays null in that case.
    /// </summary>
    public TokenEnrollmentException(TokenEnrollmentFailure failure, string code = null, int? limit = null, string organization = null, bool? personal = null)
        : base(code ?? failure.ToString())
    {
        this.Failure = failure;
        this.Code = code;
        this.Limit = limit;
        this.Organization = organization;
        this.Personal = personal;
    }

    public TokenEnrollmentException() : this(TokenEnrollmentFailure.Failed) { }

    public TokenEnrollmentException(string message) : this(TokenEnrollmentFailure.Failed, message) { }

    /// <summary>
    /// Unlike the other constructors, this one keeps innerException and stores message as Code,
    /// with Failure set to Failed.
    /// </summary>
    public TokenEnrollmentException(string message, Exception innerException) : base(message, innerException)
    {
        this.Failure = TokenEnrollmentFailure.Failed;
        this.Code = message;
    }

    public static TokenEnrollmentException Refusal(string code, string body = null)
    {
        // Matching ignores case through ToLowerInvariant. A null code becomes empty, falls to
        // default and returns null.
        switch ((code ?? string.Empty).ToLowerInvariant())
        {
            case "token_in_use":
                return new TokenEnrollmentException(TokenEnrollmentFailure.TokenInUse);
            case "token_scope_change":
                return new TokenEnrollmentException(TokenEnrollmentFailure.ScopeChange);
            case "token_limit_reached":
                int? limit = null;
                string organizationEtsi = null;
                bool? personal = null;
                // Each detail is optional. A missing or mistyped field, or a limit outside the
                // Int32 range, leaves its value null, and malformed JSON is swallowed so the
                // refusal is still returned.
                if (!string.IsNullOrEmpty(body))
                {
                    try
                    {
                        using JsonDocument document = JsonDocument.Parse(body);
                        JsonElement root = document.RootElement;
                        if (root.ValueKind == JsonValueKind.Object)
                        {
                            if (root.TryGetProperty("limit", out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int limitValue))
                            {
                                limit = limitValue;
                            }

                            if (root.TryGetProperty("kind", out JsonElement kind) && kind.ValueKind == JsonValueKind.String)
                            {
                                // The kind is compared without regard to case: personal gives
                                // true, organization gives false, and any other string gives null.
                                personal = kind.GetString()?.ToLowerInvariant() switch
                                {
                                    "personal" => true,
                                    "organization" => false,
                                    _ => null
                                };
                            }

                            // The identifier is taken only from a non-empty string at
                            // organization.etsi, for example {"organization":{"etsi":"X"}} gives
                            // X.
                            if (root.TryGetProperty("organization", out JsonElement organization) && organization.ValueKind == JsonValueKind.Object && organization.TryGetProperty("etsi", out JsonElement etsi) && etsi.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(etsi.GetString()))
                            {
                                organizationEtsi = etsi.GetString();
                            }
                        }
                    }
                    catch (JsonException)
                    {
                    }
                }

                return new TokenEnrollmentException(TokenEnrollmentFailure.LimitReached, limit: limit, organization: organizationEtsi, personal: personal);
            default:
                return null;
        }
    }
}
