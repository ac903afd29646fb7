/*
 * Picks a signature stamp placement by trying a preferred shape and then a narrow one. Only a
 * RequestInvalid error moves on to the next shape, and any other error is returned at once.
 * Suggest reports a null suggestion when neither shape fits. Prepare instead falls back to signing
 * with no appearance.
 */
namespace velsaRa.Application.Abstractions;

using velsaRa.Domain.Pades;
using velsaRa.Domain.Primitives;

public static class PdfStamp
{
    public static readonly PadesAppearance Preferred = new(0, 340, 36, 220, 64, false);
    /// <summary>
    /// Narrow differs from Preferred only in its second value, 36 instead of 340.
    /// </summary>
    public static readonly PadesAppearance Narrow = new(0, 36, 36, 220, 64, false);

    public static Result<PadesSuggestion?> Suggest(IEidPades pades, byte[] pdf, int page = 0)
    {
        ArgumentNullException.ThrowIfNull(pades);
        foreach (var shape in new[] { Preferred, Narrow })
        {
            var result = pades.SuggestPlacement(pdf, shape with { Page = page });
            if (result.IsSuccess) return Result<PadesSuggestion?>.Success(result.Value);
            if (result.Error.Message != PadesErrors.RequestInvalid) return Result<PadesSuggestion?>.Failure(result.Error);
        }
        return Result<PadesSuggestion?>.Success(null);
    }

    public static Result<PadesPrepared> Prepare(IEidPades pades, byte[] pdf,
        PadesPrepareOptions options, PadesAppearance? chosen)
    {
        ArgumentNullException.ThrowIfNull(pades);
        ArgumentNullException.ThrowIfNull(options);
        if (chosen is not null)
        {
            // Setting Exact on a caller-chosen appearance is meant to make the implementation use
            // it as given. There is no shape fallback on this path.
            return pades.Prepare(pdf, options with { Appearance = chosen with { Exact = true } });
        }
        return Prepare(pades, pdf, options);
    }

    public static Result<PadesPrepared> Prepare(IEidPades pades, byte[] pdf,
        PadesPrepareOptions options)
    {
        ArgumentNullException.ThrowIfNull(pades);
        ArgumentNullException.ThrowIfNull(options);
        foreach (var shape in new[] { Preferred, Narrow })
        {
            var result = pades.Prepare(pdf, options with { Appearance = shape });
            if (result.IsSuccess || result.Error.Message != PadesErrors.RequestInvalid) return result;
        }
        // This is reached only when both shapes fail with RequestInvalid, and the PDF is then
        // prepared with no visible stamp.
        return pades.Prepare(pdf, options with { Appearance = null });
    }
}
