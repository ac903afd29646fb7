/*
 * Holds the view model's private state types for user actions and loading, a helper that decodes a
 * CA certificate from the loaded list, and public records describing signature-verification
 * results for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using velsaRa.Domain.Certificates;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{

  // Every user-action state (PIN change, unblock, test, initialize), each carrying its own message.
  private sealed record ActionState(int Kind, string Text = "")
  {
    public static readonly ActionState Idle = new(0);
    public static readonly ActionState Running = new(1);
    /// <summary>
    /// Kinds run 0 idle, 1 running, 2 ok, 3 error, so IsRunning is true only for Running.
    /// </summary>
    public static ActionState Done(string t) => new(OpState.OutcomeOk, t);
    public static ActionState Failed(string t) => new(OpState.OutcomeError, t);
    public bool IsRunning => Kind == 1;
  }

  private enum Load { NotStarted, Loading, Loaded, Failed }

  /// <summary>The finished kinds of <see cref="ActionState"/> the sheets show a result for.</summary>
  private static class OpState
  {
    public const int OutcomeOk = 2;
    public const int OutcomeError = 3;
  }

  private byte[]? CaCertificateBytes(string type)
  {
    // Takes the first certificate of the requested type that is valid and has a non-empty value.
    string? b64 = _caCertificates.FirstOrDefault(c => c.Type == type && c.IsValid && c.CertValueB64.Length > 0)?.CertValueB64;
    if (b64 is null)
      return null;
    try
    {
      return Convert.FromBase64String(b64);
    }
    catch (FormatException)
    {
      // Malformed Base64 gives null, just as a missing certificate does.
      return null;
    }
  }
}

public sealed record SignatureVerifyRow(string Label, string Value, string Variant = "", bool Mono = false)
{
  /// <summary>
  /// A row counts as a status row whenever Variant is non-empty.
  /// </summary>
  public bool IsStatus => Variant.Length > 0;
}

public sealed record SignatureVerifyItem(string Number, string Who, string When, string VerdictLabel, string Variant, IReadOnlyList<SignatureVerifyRow> Rows, string ProblemsLabel, IReadOnlyList<string> Problems)
{
  public bool HasProblems => Problems.Count > 0;
}
