using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.SignatureVerify;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Windows.Foundation;

#pragma warning disable CA1416 // WinUI is Windows-only; this file belongs to a Windows TFM.

namespace velsaRa.Client.Services;

/// <summary>
/// <see cref="IPdfSignatureVerifier"/> backed by the WebView2 runtime: a hidden, never-rendered
/// <see cref="WebView2"/> (parked in the host panel — it cannot run otherwise) navigates to the
/// bundled validator page and receives the PDF (base64) over a web message; the validator's JSON
/// reply is classified by <see cref="SignatureVerifyRules"/>.
///
/// Hardening: a single fabricated in-memory origin is the ONLY navigable URL; scripts and
/// web-messages are enabled (the validator needs both); dev tools, dialogs, context menu, new
/// windows, downloads and host objects are blocked; autofill/password autosave disabled; the
/// environment gets its own user-data folder. Each request carries a correlation id, so only the
/// matching reply completes the call. The WebView is removed and closed per call.
/// </summary>
internal sealed class WebView2PdfSignatureVerifier(Func<Panel> host) : IPdfSignatureVerifier
{
    /// <summary>Virtual origin: the bundled page is the ONLY document loaded here (no URL bar).</summary>
    private const string Origin = "https://eid-verify.invalid/";

    /// <summary>Correlation id for the single request sent per verify call.</summary>
    private const int RequestId = 1;

    /// <summary>Ceiling for the page-ready handshake (first verify includes browser bring-up).</summary>
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(30);

    /// <summary>Hard watchdog around the validator's reply.</summary>
    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(90);

    /// <summary>Per-user browser state folder for the hidden WebView.</summary>
    private static string UserDataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velsaRa", "WebView2");

    /// <summary>Inbound message to the validator page (JSON-serialized over postMessage).</summary>
    private sealed record Request(
        [property: JsonPropertyName("id")] int Id,
        [property: JsonPropertyName("pdf")] string Pdf,
        [property: JsonPropertyName("opts")] string Opts);

    /// <summary>Outbound message from the page: the readiness handshake or a correlated reply.</summary>
    private sealed record Reply(
        bool Ready,
        int Id,
        string? Result)
    {
        /// <summary>Tolerant parse: null/malformed payloads are dropped by the caller.</summary>
        public static Reply? Read(string? json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;
                if (root.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
                var ready = root.TryGetProperty("ready", out var r) && r.ValueKind == System.Text.Json.JsonValueKind.True;
                var id = root.TryGetProperty("id", out var i) && i.TryGetInt32(out var iv) ? iv : 0;
                var result = root.TryGetProperty("result", out var res) && res.ValueKind == System.Text.Json.JsonValueKind.String
                    ? res.GetString() : null;
                return new Reply(ready, id, result);
            }
            catch (System.Text.Json.JsonException) { return null; }
        }
    }

    /// <summary>
    /// Awaits <paramref name="task"/> for at most <paramref name="timeout"/> with the caller's
    /// cancellation folded in. Caller token → <see cref="OperationCanceledException"/>;
    /// timeout → <c>false</c>; otherwise the task's own result.
    /// </summary>
    private static async Task<bool> Within(Task<bool> task, TimeSpan timeout, CancellationToken ct)
    {
        // Task.Delay with ct ends cancelled rather than throwing, and WhenAny swallows that, so
        // cancellation is surfaced by the next line.
        var done = await Task.WhenAny(task, Task.Delay(timeout, ct));
        // Cancellation is checked before the result, so a cancel always wins, even if the task has
        // already finished.
        ct.ThrowIfCancellationRequested();
        // The && short-circuits: on timeout the task is never awaited, and its faults surface only
        // if it won the race.
        return done == task && await task;
    }

    public async Task<PdfVerifyOutcome> VerifyAsync(
        byte[] pdf, string options, CancellationToken ct = default)
    {
        // A null array throws, but an empty array passes through to the validator.
        ArgumentNullException.ThrowIfNull(pdf);

        // Cheap gate before a browser process spins up.
        if (pdf.Length > SignatureVerifyRules.MaxBytes) return PdfVerifyOutcome.Failure(VerifyError.NotVerified);

        // The validator page comes from the bundled assets.
        var page = PdfValidatorAssets.Page();
        if (page is null) return PdfVerifyOutcome.Failure(VerifyError.Unknown);

        // The visual tree is UI-thread affine — resolve the host panel here.
        var root = host();
        // Nothing has been created yet, so returning early here leaves nothing to clean up.
        if (root is null) return PdfVerifyOutcome.Failure(VerifyError.Unknown);

        var webView = new WebView2
        {
            Width = 1,
            Height = 1,
            Opacity = 0,            // hidden + never rendered; focus/input can't reach the WebView
            IsHitTestVisible = false,
            IsTabStop = false,
        };
        // The WebView is attached before the core is initialised. The finally block removes it on
        // every exit path, including cancellation.
        root.Children.Add(webView);
        try
        {
            CoreWebView2Environment env;
            try
            {
                env = await CoreWebView2Environment.CreateWithOptionsAsync(
                    browserExecutableFolder: null,         // the installed Evergreen runtime
                    userDataFolder: UserDataFolder,        // our own browser state
                    options: new CoreWebView2EnvironmentOptions());
                await webView.EnsureCoreWebView2Async(env);
            }
            catch (Exception ex) when (
                ex is COMException or FileNotFoundException or InvalidOperationException or ArgumentException)
            {
                // WebView2 runtime missing or failed to start.
                Log.Warning("WebView2 unavailable for signature verify: {Type} 0x{HResult:X8}",
                    ex.GetType().FullName, ex.HResult);
                return PdfVerifyOutcome.Failure(VerifyError.VerifierUnavailable);
            }

            var core = webView.CoreWebView2;
            var settings = core.Settings;
            settings.AreDevToolsEnabled = false;
            settings.AreDefaultContextMenusEnabled = false;
            settings.AreDefaultScriptDialogsEnabled = false;
            settings.AreHostObjectsAllowed = false;
            settings.AreBrowserAcceleratorKeysEnabled = false;
            settings.IsStatusBarEnabled = false;
            settings.IsZoomControlEnabled = false;
            settings.IsPasswordAutosaveEnabled = false;
            settings.IsGeneralAutofillEnabled = false;
            settings.IsScriptEnabled = true;        // the validator needs script…
            settings.IsWebMessageEnabled = true;    // …and message exchange

            // Both results are set from WebView2 event handlers. Asynchronous continuations stop
            // the awaiting code from running inline inside those handlers.
            var ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var reply = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Every request under the origin is answered in memory: the page itself, 404 otherwise.
            core.AddWebResourceRequestedFilter($"{Origin}*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += (c, e) =>
            {
                // This is an exact string match. Any other path or query under the origin gets an
                // empty 404 response.
                var isPage = e.Request.Uri == Origin;
                var bytes = isPage ? System.Text.Encoding.UTF8.GetBytes(page) : [];
                // The handler captures env, so responses come from the environment that created
                // this core.
                e.Response = env.CreateWebResourceResponse(
                    new MemoryStream(bytes).AsRandomAccessStream(),
                    isPage ? 200 : 404,
                    isPage ? "OK" : "Not Found",
                    isPage ? "Content-Type: text/html; charset=utf-8\r\nCache-Control: no-store" : string.Empty);
            };
            // Every URI except the exact origin is cancelled, including other paths on the same
            // host.
            core.NavigationStarting += (_, e) => { if (e.Uri != Origin) e.Cancel = true; };
            core.NewWindowRequested += (_, e) => e.Handled = true;            // no new windows/popups
            core.DownloadStarting += (_, e) => e.Cancel = true;               // no downloads
            core.ProcessFailed += (_, _) =>
            {
                // A crash ends both waits. Before ready it yields Unknown; after the request is
                // sent, ParseReply receives null.
                _ = ready.TrySetResult(false);
                _ = reply.TrySetResult(null);
            };
            // Only failure is signalled here. A successful load still waits for the page's own
            // ready message.
            core.NavigationCompleted += (sender, e) => { if (!e.IsSuccess) _ = ready.TrySetResult(false); };
            core.WebMessageReceived += (sender, e) =>
            {
                string message;
                try { message = e.TryGetWebMessageAsString() ?? string.Empty; }
                catch (ArgumentException) { return; }   // non-string payload: drop silently
                var parsed = Reply.Read(message);
                if (parsed is null) return;             // a page posting arbitrary strings
                // TrySetResult means repeated ready messages, or replies arriving after the first
                // one, are ignored.
                if (parsed.Ready) { _ = ready.TrySetResult(true); return; }
                // Read defaults a missing or non-integer id to 0, so such replies never match the
                // request id of 1.
                if (parsed.Id == RequestId) _ = reply.TrySetResult(parsed.Result);
            };

            core.Navigate(Origin);
            if (!await Within(ready.Task, LoadTimeout, ct))
            {
                // Page never signalled ready — browser/page failure, not a signature verdict.
                return PdfVerifyOutcome.Failure(VerifyError.Unknown);
            }

            // The JS runs in-page; the PDF crosses only as base64 text.
            core.PostWebMessageAsJson(System.Text.Json.JsonSerializer.Serialize(new Request(
                RequestId, Convert.ToBase64String(pdf), options)));

            var watchdog = Task.Delay(CheckTimeout, ct);
            var done = await Task.WhenAny(reply.Task, watchdog);
            // This check comes before the timeout check, so cancellation is never reported as
            // Timeout.
            ct.ThrowIfCancellationRequested();
            // A page that loaded but never replied maps to Timeout, which is distinct from the
            // Unknown returned for a page that never became ready.
            if (done != reply.Task) return PdfVerifyOutcome.Failure(VerifyError.Timeout);

            return SignatureVerifyRules.ParseReply(await reply.Task);
        }
        finally
        {
            // The WebView is detached from the panel first, then closed, so no closed control
            // stays in the visual tree.
            root.Children.Remove(webView);
            webView.Close();
        }
    }
}
