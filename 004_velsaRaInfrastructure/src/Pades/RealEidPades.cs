/*
 * Adapts the domain PAdES contract to the EidPades SDK. It copies domain options and appearances
 * into SDK types, calls the SDK's static Prepare, SuggestPlacement or CompleteAsync, and maps the
 * results back. Prepare returns an opaque SDK state that must come back unchanged to CompleteAsync
 * with the external signature. Only CompleteAsync gets an HttpClient and a cancellation token.
 * Each public call turns EidPadesException into a coded ApiError through Failed. Any other
 * exception, except cancellation, becomes a generic internal error through Unexpected, so
 * cancellation still reaches the caller.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using GeregeSystems.VelsaRa.Pades;
using Microsoft.Extensions.Logging;

namespace velsaRa.Infrastructure.Pades;

/// <summary>
/// Real <see cref="IEidPades"/>: in-process call into the GeregeSystems.VelsaRa.Pades SDK.
/// CompleteAsync hands the SDK the named "velsaRa.Pades" <see cref="HttpClient"/>.
/// </summary>
public sealed class RealEidPades : IEidPades
{
    private readonly IHttpClientFactory _http;
    private readonly ILogger<RealEidPades> _logger;

    public RealEidPades(IHttpClientFactory http, ILogger<RealEidPades> logger)
    {
        _http = http;
        _logger = logger;
    }

    public Result<PadesPrepared> Prepare(byte[] pdf, PadesPrepareOptions options)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(options);
        try
        {
            // A null certificate is passed as an empty array, so the SDK decides how to reject it.
            // The other options are copied as they are.
            PreparedDocument p = EidPades.Prepare(pdf, new PrepareOptions
            {
                SignerCert = options.SignerCert ?? Array.Empty<byte>(),
                Chain = options.Chain,
                SignerName = options.SignerName,
                Reason = options.Reason,
                ClaimedRole = options.ClaimedRole,
                SigningTime = options.SigningTime,
                DocId = options.DocId,
                VerifyPage = options.VerifyPage,
                FileName = options.FileName,
                Lang = options.Lang,
                Appearance = options.Appearance is { } appearance ? ToSdk(appearance) : null,
                VerifyPagePosition = options.VerifyPagePosition,
            });
            // A null SDK placement stays null through ToPlacement.
            return Result<PadesPrepared>.Success(new PadesPrepared(
                p.Dtbs, p.Digest, p.State, p.DocId, ToPlacement(p.Placement)));
        }
        catch (EidPadesException e)
        {
            return Result<PadesPrepared>.Failure(Failed(e, "prepare"));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException, including TaskCanceledException,
            // propagate instead of being reported as an error.
            return Result<PadesPrepared>.Failure(Unexpected(e, "prepare"));
        }
    }

    public Result<PadesSuggestion> SuggestPlacement(byte[] pdf, PadesAppearance appearance)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        ArgumentNullException.ThrowIfNull(appearance);
        try
        {
            // The page size and page count come from the SDK for the suggested placement. The
            // status goes through ToStatus.
            PlacementSuggestion s = EidPades.SuggestPlacement(pdf, ToSdk(appearance));
            return Result<PadesSuggestion>.Success(new PadesSuggestion(
                new PadesPlacement(s.Page, s.X, s.Y, s.Width, s.Height, ToStatus(s.Status)),
                s.PageWidth,
                s.PageHeight,
                s.PageCount));
        }
        catch (EidPadesException e)
        {
            return Result<PadesSuggestion>.Failure(Failed(e, "suggest"));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return Result<PadesSuggestion>.Failure(Unexpected(e, "suggest"));
        }
    }

    /// <summary>
    /// Used by both Prepare and SuggestPlacement, so a field added to PadesAppearance must be
    /// copied here too.
    /// </summary>
    private static Appearance ToSdk(PadesAppearance a) => new()
    {
        Page = a.Page,
        X = a.X,
        Y = a.Y,
        Width = a.Width,
        Height = a.Height,
        Exact = a.Exact,
    };

    public async Task<Result<PadesCompleted>> CompleteAsync(
        byte[] state, byte[] signature, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(signature);
        try
        {
            // A new client comes from the factory on each call and carries whatever is configured
            // under this name.
            HttpClient http = _http.CreateClient("velsaRa.Pades");
            // The token reaches the SDK. ConfigureAwait(false) avoids resuming on a captured
            // context.
            Completed c = await EidPades
                .CompleteAsync(state, signature, new CompleteOptions { HttpClient = http }, ct)
                .ConfigureAwait(false);
            return Result<PadesCompleted>.Success(new PadesCompleted(
                c.Pdf,
                c.DocId,
                c.Cms,
                c.OutSha256,
                c.InSha256,
                c.HasPage,
                string.IsNullOrEmpty(c.PageSha256) ? null : c.PageSha256,
                c.RevIndex,
                c.PriorCmsSha256,
                c.SigRevSha256));
        }
        catch (EidPadesException e)
        {
            return Result<PadesCompleted>.Failure(Failed(e, "complete"));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            return Result<PadesCompleted>.Failure(Unexpected(e, "complete"));
        }
    }

    public static PadesPlacement? ToPlacement(GeregeSystems.VelsaRa.Pades.Placement? p) =>
        p is null ? null : new PadesPlacement(p.Page, p.X, p.Y, p.Width, p.Height, ToStatus(p.Status));

    /// <summary>
    /// Placed and any status not listed fall to the default arm, so an unknown SDK status is
    /// reported as Placed.
    /// </summary>
    private static PadesPlacementStatus ToStatus(GeregeSystems.VelsaRa.Pades.PlacementStatus s) => s switch
    {
        GeregeSystems.VelsaRa.Pades.PlacementStatus.Uncertain => PadesPlacementStatus.Uncertain,
        GeregeSystems.VelsaRa.Pades.PlacementStatus.Clamped => PadesPlacementStatus.Clamped,
        GeregeSystems.VelsaRa.Pades.PlacementStatus.Custom => PadesPlacementStatus.Custom,
        _ => PadesPlacementStatus.Placed,
    };

    /// <summary>
    /// Maps a library failure to an <see cref="ApiError"/> by its code. Revocation failures are
    /// server errors (CERTIFICATE_REVOKED when the certificate is revoked); output, state and CMS
    /// failures and "INTERNAL" are internal errors; all other codes are bad requests.
    /// </summary>
    public static ApiError ToApiError(EidPadesException e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // The guarded arm must stay before the combined one. Otherwise a revoked certificate would
        // map to a server error instead of a bad request with CertificateRevoked.
        return e.Code switch
        {
            EidPadesErrorCode.CertRevokedOrStale
                when e.InnerException is CertificateRevokedException => ApiError.BadRequest(PadesErrors.CertificateRevoked),
            EidPadesErrorCode.RevocationUnavailable
                or EidPadesErrorCode.CertRevokedOrStale => ApiError.Server(e.RawCode),
            EidPadesErrorCode.OutputNotFinalized or EidPadesErrorCode.StateInvalid
                or EidPadesErrorCode.CmsInvalid => ApiError.Internal(e.RawCode),
            EidPadesErrorCode.Internal => ApiError.Internal(
                string.IsNullOrEmpty(e.RawCode) ? PadesErrors.Internal : e.RawCode),
            _ => ApiError.BadRequest(e.RawCode),
        };
    }

    /// <summary>Logs the cause (never PDF/state content) and maps it to an <see cref="ApiError"/>.</summary>
    private ApiError Failed(EidPadesException e, string op)
    {
        // Only the message is logged, without the exception object or stack.
        _logger.LogWarning("PAdES {Op} failed: {Message}", op, e.Message);
        return ToApiError(e);
    }

    /// <summary>Any other exception: an internal error with no details.</summary>
    private ApiError Unexpected(Exception e, string op)
    {
        // The full exception is logged, but the returned error carries only the generic code.
        _logger.LogError(e, "PAdES {Op}: unexpected {Type}", op, e.GetType().Name);
        return ApiError.Internal(PadesErrors.Internal);
    }
}
