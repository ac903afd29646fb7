namespace velsaRa.Infrastructure.Tokens.Pkcs11;

using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

/// <summary>The provenance of the PKCS#11 module about to be loaded — it opens the reader and takes the PIN, so an arbitrary module has to be rejected.</summary>
/// <remarks>
/// <para>Two checks, both against the module's embedded Authenticode signature:</para>
/// • the PE's own signature verifies — <c>WinVerifyTrust</c>, revocation skipped, URLs retrieved from cache only;
/// • the signer's certificate names exactly one organisation, and it is on <see cref="AllowedPublishers"/>.
/// </remarks>
public static class Pkcs11ModuleTrust
{
    /// <summary>The organisations whose signed modules are allowed in.</summary>
    public static readonly IReadOnlySet<string> AllowedPublishers = new HashSet<string>(StringComparer.Ordinal)
    {
        "Feitian Technologies Co., Ltd.",
        "Hypersecu Information Systems Inc.",
    };

    /// <summary>
    /// Accepts a subject only when it has exactly one O attribute, that attribute is not part of a
    /// multi-valued RDN, and its value matches a list entry exactly with case sensitivity.
    /// </summary>
    public static bool IsAllowedSigner(X500DistinguishedName subject)
    {
        ArgumentNullException.ThrowIfNull(subject);
        string? organisation = null;
        foreach (var rdn in subject.EnumerateRelativeDistinguishedNames(reversed: true))
        {
            // Any multi-valued RDN rejects the whole name, so an organisation cannot be hidden
            // inside a combined element.
            if (rdn.HasMultipleElements) return false;
            if (rdn.GetSingleElementType().Value == "2.5.4.10") // O (RFC 4514 attribute type)
            {
                // A second O attribute rejects the name instead of picking one of them.
                if (organisation is not null) return false;
                organisation = rdn.GetSingleElementValue();
            }
        }

        return organisation is not null && AllowedPublishers.Contains(organisation);
    }

    public static bool IsTrustedModule(string path)
    {
        // Outside Windows no module is trusted, because the check depends on wintrust.dll.
        if (!OperatingSystem.IsWindows() || !File.Exists(path)) return false;
        // The signature must verify before the signer is read. Otherwise an unsigned or tampered
        // file could still present an allowed certificate.
        if (VerifyEmbeddedSignature(path) is not 0) return false;
        try
        {
            // Reads the certificate from the embedded signature. A file without one throws
            // CryptographicException and is rejected.
            using var signer = X509Certificate.CreateFromSignedFile(path);
            using var certificate = new X509Certificate2(signer);
            return IsAllowedSigner(certificate.SubjectName);
        }
        catch (CryptographicException)
        {
            return false;
        }
    }

    // WINTRUST_ACTION_GENERIC_VERIFY_V2.
    private static readonly Guid WintrustActionGenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    private const uint WtdUiNone = 2;
    private const uint WtdRevokeNone = 0;
    private const uint WtdChoiceFile = 1;
    private const uint WtdStateActionIgnore = 0;
    private const uint WtdCacheOnlyUrlRetrieval = 0x00001000;

    /// <returns>0 when the PE and its chain verify; otherwise the WINTRUST error code.</returns>
    private static int VerifyEmbeddedSignature(string path)
    {
        // The path string is allocated unmanaged so that it stays at a fixed address while
        // WinVerifyTrust reads it.
        var fileInfo = new WintrustFileInfo
        {
            CbStruct = (uint)Marshal.SizeOf<WintrustFileInfo>(),
            PcwszFilePath = Marshal.StringToHGlobalUni(path),
        };
        // WINTRUST_DATA refers to the file info by pointer, so the struct is copied into unmanaged
        // memory.
        var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf<WintrustFileInfo>());
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, fDeleteOld: false);
            var data = new WintrustData
            {
                CbStruct = (uint)Marshal.SizeOf<WintrustData>(),
                DwUIChoice = WtdUiNone,
                FdwRevocationChecks = WtdRevokeNone,
                DwUnionChoice = WtdChoiceFile,
                PFile = fileInfoPtr,
                DwStateAction = WtdStateActionIgnore,
                DwProvFlags = WtdCacheOnlyUrlRetrieval,
            };

            var action = WintrustActionGenericVerifyV2;
            // A null window handle together with WtdUiNone means no dialog is ever shown. Any
            // result other than 0 rejects the module.
            return WinVerifyTrust(IntPtr.Zero, ref action, ref data);
        }
        finally
        {
            // Both buffers are freed even if the call throws. The struct copy holds no owned
            // pointers, so freeing the block is enough.
            Marshal.FreeHGlobal(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfo.PcwszFilePath);
        }
    }

    /// <summary>
    /// Restricts the DLL search to System32 so that a wintrust.dll placed elsewhere is not picked
    /// up.
    /// </summary>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionId, ref WintrustData pWvtData);

    // Only the filled fields are used; every other pointer stays NULL (unset fields are zero).
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WintrustFileInfo
    {
        /// <summary>
        /// Field order and types must follow the native layout, because CbStruct reports the
        /// marshalled size to the API.
        /// </summary>
        public uint CbStruct;
        public IntPtr PcwszFilePath;
        public IntPtr HFile;
        public IntPtr PgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WintrustData
    {
        public uint CbStruct;
        public IntPtr PPolicyCallbackData;
        public IntPtr PSipClientData;
        public uint DwUIChoice;
        public uint FdwRevocationChecks;
        public uint DwUnionChoice;
        public IntPtr PFile;
        public uint DwStateAction;
        public IntPtr HWvtStateData;
        public IntPtr PwszUrlReference;
        public uint DwProvFlags;
        public uint DwUIContext;
        public IntPtr PSignatureSettings; // NULL here
    }
}
