/*
 * Turns token-related exceptions and server error codes into localized user messages through an
 * ILocalizationService. T adds the "Tk_" prefix to keys, and F formats the resulting pattern with
 * the current culture; the other methods build on these two. Message picks a branch by exception
 * type: enrollment failures, portal responses and eID token errors each get their own keys.
 * CodeMessage maps server codes to keys for both enrollment and portal errors. Anything left
 * unrecognized ends in the generic signing error.
 */
using System;
using System.Globalization;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Presentation.Services
{
    public static class TokenMessages
    {
        /// <summary>
        /// Every lookup gets the "Tk_" prefix, so callers pass only the suffix, such as
        /// "errDisabled".
        /// </summary>
        public static string T(this ILocalizationService l10n, string key)
        {
            ArgumentNullException.ThrowIfNull(l10n);

            return l10n.GetString("Tk_" + key);
        }

        /// <summary>
        /// F formats with CultureInfo.CurrentCulture, and the null check on l10n happens inside T.
        /// </summary>
        public static string F(this ILocalizationService l10n, string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, l10n.T(key), args);
        }

        /// <summary>
        /// Returns a full resource key, not a "Tk_" suffix; a null error or an unlisted message
        /// gives "Token_Error_Generic".
        /// </summary>
        public static string RegistryErrorKey(ApiError? error)
        {
            return error?.Message switch
            {
                "pin_incorrect" => "Token_Error_PinIncorrect",
                "pin_locked" => "Token_Error_PinLocked",
                "pin_required" => "Token_Error_PinRequired",
                "not_logged_in" => "Token_Error_NotLoggedIn",
                "key_not_found" => "Token_Error_KeyNotFound",
                "not_implemented" => "Token_Error_NotImplemented",
                _ => "Token_Error_Generic",
            };
        }

        /// <summary>
        /// A null error or an unlisted exception type matches no case and reaches the generic
        /// message at the end.
        /// </summary>
        public static string Message(ILocalizationService l10n, Exception error)
        {
            ArgumentNullException.ThrowIfNull(l10n);

            switch (error)
            {
                case TokenEnrollmentException te:
                    switch (te.Failure)
                    {
                        case TokenEnrollmentFailure.Disabled:
                            return l10n.T("errDisabled");

                        case TokenEnrollmentFailure.VerificationCodeMismatch:
                            return l10n.T("errVCMismatch");

                        case TokenEnrollmentFailure.Issuance:
                            // A null Code is passed on as empty text, which matches no key in
                            // CodeMessage, so a missing code and an unknown code both fall back to
                            // errIssuance.
                            return CodeMessage(l10n, te.Code ?? string.Empty) ?? l10n.T("errIssuance");

                        case TokenEnrollmentFailure.LimitReached:
                            // If Personal is true, that branch wins. If Personal is false and
                            // Organization is set, Limit 0 gives the closed message, and any other
                            // Limit gives the limit message with the cap and a hint. Every other
                            // case, including Personal null, gives the generic limit text.
                            return te.Personal is true
                                ? l10n.T("errClosedPersonal")
                                : te.Personal is false && te.Organization is { } organization
                                    ? te.Limit == 0
                                        ? l10n.F("errClosedOrg", organization)
                                        : l10n.F("errLimitOrg", organization) + Cap(l10n, te.Limit) + " " + l10n.T("limitHint")
                                    : l10n.T("errLimitGeneric") + " " + l10n.T("limitHint");

                        case TokenEnrollmentFailure.TokenInUse:
                            return l10n.T("errTokenInUse");

                        case TokenEnrollmentFailure.ScopeChange:
                            return l10n.T("errScopeChange");
                    }
                    // Failure values without a case leave the inner switch and get the generic
                    // message.
                    break;

                case PortalException pe:
                    if (pe.Status == 429)
                    {
                        // When RetryAfter is missing, the wait shown is one minute, which Duration
                        // renders as "1m 0s".
                        return l10n.F("errRateLimited", Duration(pe.RetryAfter ?? TimeSpan.FromMinutes(1)));
                    }

                    if (pe.Status == 0)
                    {
                        // Status 0 uses the unprefixed signing keys and picks the timeout text
                        // only when Code is exactly "timeout".
                        return l10n.GetString(pe.Code == "timeout" ? "Sign_Error_Timeout" : "Sign_Error_Network");
                    }

                    var mapped = CodeMessage(l10n, pe.Code);
                    // A 403 gets the forbidden text only when its code had no mapping, so a mapped
                    // code takes precedence.
                    if (mapped == null && pe.Status == 403)
                    {
                        mapped = l10n.T("errForbidden");
                    }

                    return mapped ?? l10n.GetString("Sign_Error_Generic");

                case EidTokenException ete:
                    // PukIncorrect appends the remaining tries when they are known, for example "
                    // (2)". Unlisted errors append ReturnValue as "CKR=0x" plus eight uppercase
                    // hex digits, or the enum name when there is no ReturnValue.
                    return ete.Error switch
                    {
                        EidTokenError.CertificateKeyMismatch => l10n.T("errKeyMismatch"),
                        EidTokenError.PinIncorrect => l10n.T("errPINIncorrect"),
                        EidTokenError.PinLocked => l10n.T("errPINLocked"),
                        EidTokenError.FormatNeedsSingleToken => l10n.T("errFormatSingle"),
                        EidTokenError.MultipleTokens => l10n.T("multipleTokens"),
                        EidTokenError.NotBundled => l10n.T("notBundled"),
                        EidTokenError.TokenNotFound => l10n.T("tokenGone"),
                        EidTokenError.PukIncorrect => l10n.T("errPUKIncorrect") + (ete.TriesLeft.HasValue ? " (" + ete.TriesLeft.GetValueOrDefault().ToString(CultureInfo.CurrentCulture) + ")" : string.Empty),
                        EidTokenError.PukBlocked => l10n.T("errPUKBlocked") + " " + l10n.T("pukLockedHelp"),
                        EidTokenError.SingleReaderRequired => l10n.T("errSingleToken"),
                        _ => l10n.T("errTokenOperation") + " (" + (ete.ReturnValue.HasValue ? "CKR=0x" + ete.ReturnValue.GetValueOrDefault().ToString("X8", CultureInfo.InvariantCulture) : ete.Error.ToString()) + ")",
                    };
            }

            return l10n.GetString("Sign_Error_Generic");
        }

        /// <summary>
        /// Cap gives an empty string for a null limit; otherwise a leading space and limitValue
        /// formatted with the number, for example " " plus limitValue with "3".
        /// </summary>
        private static string Cap(ILocalizationService l10n, int? limit) => limit is { } value
            ? " " + l10n.F("limitValue", value.ToString(CultureInfo.CurrentCulture))
            : string.Empty;

        private static string Duration(TimeSpan wait)
        {
            // Fractions are truncated and anything under one second is raised to 1. For example,
            // 3725 seconds gives "1h 2m" with the seconds dropped, 90 gives "1m 30s", and 0.4
            // gives "1s".
            int seconds = Math.Max(1, (int)wait.TotalSeconds);
            return seconds >= 3600 ? $"{seconds / 3600}h {(seconds % 3600) / 60}m"
                : seconds >= 60 ? $"{seconds / 60}m {seconds % 60}s"
                : $"{seconds}s";
        }

        public static string? CodeMessage(ILocalizationService l10n, string code)
        {
            ArgumentNullException.ThrowIfNull(l10n);

            // Matching is exact and case-sensitive, so some codes list both lowercase and
            // uppercase spellings, and several codes share errIssuance.
            string? key = code switch
            {
                "csr_invalid" => "errCsrInvalid",
                "csr_key_unsupported" => "errKeyUnsupported",
                "token_issuance_pending" => "errPending",
                "csr_key_reused" => "errKeyReused",
                "result_expired" or "RESULT_EXPIRED" => "errResultExpired",
                "token_limit_reached" or "TOKEN_LIMIT_REACHED" => "errLimitGeneric",
                "token_in_use" or "TOKEN_IN_USE" => "errTokenInUse",
                "token_scope_change" or "TOKEN_SCOPE_CHANGE" => "errScopeChange",
                "eid_not_linked" or "no_active_device" or "NO_ACTIVE_DEVICE" => "errNotLinked",
                "USER_REFUSED" => "errRefused",
                "TIMEOUT" or "EXPIRED" or "token_session_not_found" => "errTimeout",
                "csr_keys_identical" => "errKeysIdentical",
                "cert_invalid" => "errCertInvalid",
                "token_cert_revoked" or "cert_not_active" => "errCertNotActive",
                "kyc_incomplete" => "errKycIncomplete",
                "token_answer_unverified" => "errAnswerUnverified",
                "app_attestation_invalid" or "APP_ATTESTATION_INVALID" => "errAppAttestation",
                "token_label_invalid" or "token_signing_failed" or "token_serial_invalid"
                    or "token_signing_unavailable" or "invalid_token_request" => "errIssuance",
                "SIGNER_CERT_CHANGED" => "errCertChanged",
                "CSR_DIGEST_MISMATCH" => "errDigestMismatch",
                "ca_unavailable" or "ISSUANCE_FAILED" or "REGISTRY_FAILED" => "errIssuance",
                "token_cert_invalid" => "errTokenCertInvalid",
                "TOKEN_ORG_MISMATCH" or "token_org_mismatch" => "errTokenOrgMismatch",
                _ => null,
            };
            // A null result tells callers there is no mapping, so they can choose their own
            // fallback.
            return key != null ? l10n.T(key) : null;
        }
    }
}
