/*
 * Tests for how PdfStamp falls back through stamp shapes, and for how enrollment refusals and
 * pending issuance are read. ScriptedPades stands in for IEidPades: each Prepare or
 * SuggestPlacement call records the appearance it was given and takes the next scripted answer, so
 * a test can check both the outcome and the exact sequence of shapes tried. The enrollment tests
 * call TokenEnrollmentException.Refusal and TokenPendingIssuance directly with codes, bodies and
 * times.
 */
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Tests.Domain;

public class PdfStampAndEnrollmentTests
{
    /// <summary>Answers each call from a queue of error messages (null = success) and records the appearance asked for.</summary>
    sealed class ScriptedPades(params string?[] answers) : IEidPades
    {
        /// <summary>
        /// Each call takes one answer from the queue, so a script must hold as many answers as
        /// PdfStamp makes calls.
        /// </summary>
        readonly Queue<string?> _answers = new(answers);
        public List<PadesAppearance?> Asked { get; } = [];

        Result<T> Next<T>(PadesAppearance? a, T value)
        {
            Asked.Add(a);
            // A non-null answer becomes a BadRequest failure with that text as its message; null
            // gives success with the supplied value.
            return _answers.Dequeue() is { } error ? Result<T>.Failure(ApiError.BadRequest(error)) : Result<T>.Success(value);
        }

        public Result<PadesPrepared> Prepare(byte[] pdf, PadesPrepareOptions options) => Next(options.Appearance, new PadesPrepared([], [], [], "d"));
        public Result<PadesSuggestion> SuggestPlacement(byte[] pdf, PadesAppearance appearance)
            => Next<PadesSuggestion>(appearance, new(new(appearance.Page, appearance.X, 0, 0, 0, PadesPlacementStatus.Placed), 0, 0, 1));
        /// <summary>
        /// None of these tests reaches completion, so this member just throws.
        /// </summary>
        public Task<Result<PadesCompleted>> CompleteAsync(byte[] state, byte[] signature, CancellationToken ct = default) => throw new NotSupportedException();
    }

    static readonly PadesPrepareOptions Options = new([1], "a.pdf");

    [Theory]
    [InlineData(new[] { "OK" }, 1, true)]
    [InlineData(new[] { "REQUEST_INVALID", "OK" }, 2, true)]
    [InlineData(new[] { "REQUEST_INVALID", "REQUEST_INVALID", "OK" }, 3, true)]    // no stamp at all
    [InlineData(new[] { "PDF_ENCRYPTED" }, 1, false)]                             // other errors end the fallback
    public void Prepare_falls_back_through_the_shapes_only_on_request_invalid(string[] answers, int calls, bool success)
    {
        // "OK" in a row becomes a null answer, meaning success; the spread turns the answers into
        // the params array.
        var pades = new ScriptedPades([.. answers.Select(a => a == "OK" ? null : a)]);
        Assert.Equal(success, PdfStamp.Prepare(pades, [], Options).IsSuccess);
        // Shapes are expected in the order Preferred, then Narrow, then no appearance at all, and
        // calls keeps only the attempts the row expects. For example, REQUEST_INVALID then OK
        // gives Preferred, Narrow.
        Assert.Equal(new PadesAppearance?[] { PdfStamp.Preferred, PdfStamp.Narrow, null }.Take(calls), pades.Asked);
    }

    [Fact]
    public void Chosen_box_is_tried_once_as_exact_and_suggest_falls_back_to_none()
    {
        var pades = new ScriptedPades("REQUEST_INVALID");
        var chosen = new PadesAppearance(2, 10, 10, 100, 40);
        // With a box the caller chose, a single REQUEST_INVALID already fails: the box is tried
        // once, marked Exact, and there is no fallback.
        Assert.True(PdfStamp.Prepare(pades, [], Options, chosen).IsFailure);
        Assert.Equal([chosen with { Exact = true }], pades.Asked);

        // Two REQUEST_INVALID answers are expected to make Suggest succeed with a null value, and
        // every attempt stays on the requested page 3.
        var suggest = new ScriptedPades("REQUEST_INVALID", "REQUEST_INVALID");
        var none = PdfStamp.Suggest(suggest, [], page: 3);
        Assert.True(none.IsSuccess);
        Assert.Null(none.Value);
        Assert.All(suggest.Asked, a => Assert.Equal(3, a!.Page));
    }

    [Theory]
    [InlineData("TOKEN_IN_USE", null, TokenEnrollmentFailure.TokenInUse, null, null, null)]
    [InlineData("token_scope_change", null, TokenEnrollmentFailure.ScopeChange, null, null, null)]
    [InlineData("token_limit_reached", "{\"limit\":3,\"kind\":\"organization\",\"organization\":{\"etsi\":\"E1\"}}", TokenEnrollmentFailure.LimitReached, 3, "E1", false)]
    [InlineData("token_limit_reached", "{\"limit\":1.5,\"kind\":\"personal\"}", TokenEnrollmentFailure.LimitReached, null, null, true)]
    [InlineData("token_limit_reached", "not json", TokenEnrollmentFailure.LimitReached, null, null, null)]
    public void Refusals_are_typed(string code, string? body, TokenEnrollmentFailure failure, int? limit, string? org, bool? personal)
    {
        var e = TokenEnrollmentException.Refusal(code, body!)!;
        // The JSON body supplies the limit, the organization's ETSI code and the personal flag.
        // Kind organization gives Personal false and kind personal gives true. A non-integer limit
        // such as 1.5, or a body that is not JSON, leaves those fields null while the failure
        // stays LimitReached.
        Assert.Equal((failure, limit, org, personal, true), (e.Failure, e.Limit, e.Organization, e.Personal, e.IsRefusal));
    }

    [Fact]
    public void Unknown_refusal_codes_and_expiry()
    {
        // An unrecognised code gives null rather than a generic refusal.
        Assert.Null(TokenEnrollmentException.Refusal("something_else"));
        // Expiry follows either the token_session_not_found code, even with status 200, or status
        // 410 on its own; a 404 with result_pending is not expired.
        Assert.True(TokenPendingIssuance.IsExpired(200, "token_session_not_found"));
        Assert.True(TokenPendingIssuance.IsExpired(410, null));
        Assert.False(TokenPendingIssuance.IsExpired(404, "result_pending"));
        var pending = new TokenPendingIssuance("s", "T", DateTimeOffset.UnixEpoch, false, null);
        // A pending issuance created at the epoch is expected to stay live just under 24 hours and
        // to end at exactly 24.
        Assert.True(pending.IsLive(DateTimeOffset.UnixEpoch.AddHours(23.9)));
        Assert.False(pending.IsLive(DateTimeOffset.UnixEpoch.AddHours(24)));
    }
}
