using System.Runtime.InteropServices;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;

namespace velsaRa.Infrastructure.Files;

/// <summary>
/// Writes the signed PDF straight to the current user's OS Downloads folder.
/// </summary>
public sealed class DownloadsPdfStore : ISignedPdfStore
{
    private readonly Func<string> _folder;

    public DownloadsPdfStore() : this(DownloadsFolder) { }
    public DownloadsPdfStore(Func<string> folder) => _folder = folder;

    public string Save(byte[] pdf, string originalName)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        var folder = _folder();
        Directory.CreateDirectory(folder);
        // When demo mode is active do not collide with an existing real signed file: the output
        // name carries a "DEMO" marker (`<base>_DEMO.pdf`; "(1)" suffix if even that exists).
        var target = TargetPath(folder, originalName, File.Exists,
            DemoMode.IsActive ? "DEMO" : "signed");

        // Writing under a ".part" name and then moving it means a partially written file never
        // appears under the final PDF name. The move does not overwrite, so if the target appears
        // between the check and the move, the call throws instead of replacing that file.
        var tmp = target + ".part";                          // sibling + move
        File.WriteAllBytes(tmp, pdf);
        File.Move(tmp, target, overwrite: false);
        return target;
    }

    /// <summary>`<base>_<tag>.pdf`; a "_<tag> (n).pdf" suffix if that name is taken.</summary>
    public static string TargetPath(string folder, string originalName, Func<string, bool> exists,
        string tag = "signed")
    {
        ArgumentNullException.ThrowIfNull(exists);
        // Path.GetFileName drops any directory part, so a name such as "x/../report.pdf" cannot
        // point outside the folder. A null name becomes "document".
        var @base = Path.GetFileNameWithoutExtension(Path.GetFileName(originalName ?? string.Empty));
        if (string.IsNullOrWhiteSpace(@base)) @base = "document";
        var target = Path.Combine(folder, $"{@base}_{tag}.pdf");
        // Probing starts at "(1)". For example, if "a_signed.pdf" and "a_signed (1).pdf" already
        // exist, the result is "a_signed (2).pdf". The loop never ends if exists always returns
        // true.
        for (var n = 1; exists(target); n++)
            target = Path.Combine(folder, $"{@base}_{tag} ({n}).pdf");
        return target;
    }

    private static readonly Guid FolderIdDownloads = new("374DE290-123F-4565-9164-39C4925E467B");

    /// <summary>The real Downloads folder — shell32 known-folder on Windows, with a profile-join
    /// fallback elsewhere.</summary>
    public static string DownloadsFolder()
    {
        if (OperatingSystem.IsWindows() &&
            SHGetKnownFolderPath(FolderIdDownloads, 0, IntPtr.Zero, out var p) == 0)
        {
            try
            {
                // The shell allocates this string, so it must always be freed, even when it is
                // empty and the profile fallback is used.
                var path = Marshal.PtrToStringUni(p);
                if (!string.IsNullOrEmpty(path)) return path;
            }
            finally { Marshal.FreeCoTaskMem(p); }
        }
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
}
