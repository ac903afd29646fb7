/*
 * Shows the Windows common file-open dialog through GetOpenFileNameW, limited to PDF files, and
 * returns the chosen path. The caller's window handle makes the dialog modal to it, and a native
 * buffer receives the path and is freed whether the call returns or throws.
 */
using System.Runtime.InteropServices;

namespace velsaRa.Client.Services;

/// <summary>
/// Minimal native Win32 file-open picker (comdlg32 GetOpenFileName).
/// </summary>
internal static class Win32OpenFileDialog
{
    private const int MaxPath = 32_768;
    private const int OfnFileMustExist = 0x1000;
    private const int OfnPathMustExist = 0x800;
    private const int OfnNoChangeDir = 0x8;
    private const int OfnExplorer = 0x00080000;

    /// <summary>
    /// Field order and types follow the native OPENFILENAMEW layout; StructSize tells the API which
    /// layout it was given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int StructSize;
        public nint Owner;
        public nint Instance;
        public string Filter;
        public nint CustomFilter;
        public int MaxCustomFilter;
        public int FilterIndex;
        public nint File;
        public int MaxFile;
        public nint FileTitle;
        public int MaxFileTitle;
        public nint InitialDir;
        public nint Title;
        public int Flags;
        public short FileOffset;
        public short FileExtension;
        public nint DefExt;
        public nint CustData;
        public nint Hook;
        public nint TemplateName;
        public nint Reserved;
        public int ReservedInt;
        public int FlagsEx;
    }

    [DllImport("comdlg32.dll", EntryPoint = "GetOpenFileNameW", CharSet = CharSet.Unicode)]
    private static extern bool GetOpenFileName(ref OpenFileName ofn);

    /// <summary>
    /// Shows the file-open dialog filtered to PDF; null on cancel.
    /// </summary>
    public static string? PickPdf(nint owner)
    {
        nint file = Marshal.AllocHGlobal(MaxPath * sizeof(char));
        try
        {
            // Writes a terminating null so the dialog starts with no initial file name.
            Marshal.WriteInt16(file, 0);

            // MaxFile counts characters, matching the 32,768-char buffer of 65,536 bytes; filter
            // pairs are null-separated and the list ends with a double null.
            OpenFileName ofn = new()
            {
                StructSize = Marshal.SizeOf<OpenFileName>(),
                Owner = owner,
                Filter = "PDF (*.pdf)\0*.pdf\0\0",
                FilterIndex = 1,
                File = file,
                MaxFile = MaxPath,
                Flags = OfnFileMustExist | OfnPathMustExist | OfnNoChangeDir | OfnExplorer,
            };

            // A false return covers cancel and errors alike, both giving null; otherwise the path
            // is read up to its first null.
            return GetOpenFileName(ref ofn)
                ? Marshal.PtrToStringUni(file)
                : null;
        }
        finally
        {
            Marshal.FreeHGlobal(file);
        }
    }
}
