/*
 * Lists the smart cards WinSCard reports as present. It opens a user-scope context, reads the
 * reader names, and asks for every reader's state in one call. It keeps only readers whose state
 * shows a card that is present and not mute, with a non-empty ATR. A failing call yields an empty
 * list instead of an exception, and the context is released on every path once it was opened.
 */
using System.Runtime.InteropServices;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>Lists the cards WinSCard can see.</summary>
internal static class PcscCards
{
    private const uint ScopeUser = 0;
    private const uint StatePresent = 0x00000020;      // SCARD_STATE_PRESENT
    private const uint StateMute = 0x00000200;         // SCARD_STATE_MUTE
    private const int Success = 0;

    /// <summary>The responsive cards present in a reader, each with its ATR.</summary>
    public static IReadOnlyList<EidCard> List()
    {
        if (SCardEstablishContext(ScopeUser, nint.Zero, nint.Zero, out var context) != Success)
        {
            return [];
        }

        try
        {
            var readers = Readers(context);
            if (readers.Count == 0)
            {
                return [];
            }

            // A zero timeout makes the call report each reader's state as it is now instead of
            // waiting for a change.
            var states = readers.Select(n => new ReaderState { Reader = n, Atr = new byte[36] }).ToArray();
            if (SCardGetStatusChange(context, 0, states, states.Length) != Success)
            {
                return [];
            }

            // AtrLength is capped at 36 so the slice never runs past the array; a 20-byte ATR
            // becomes Atr[..20].
            return states
                .Where(s => (s.EventState & StatePresent) != 0 && (s.EventState & StateMute) == 0 && s.AtrLength != 0)
                .Select(s => new EidCard(s.Reader, s.Atr[..(int)Math.Min(s.AtrLength, 36u)]))
                .ToList();
        }
        finally
        {
            SCardReleaseContext(context);
        }
    }

    private static List<string> Readers(nint context)
    {
        var length = 0;
        // The first call passes no buffer and returns the size needed in characters; the second
        // call fills a buffer of that size.
        if (SCardListReaders(context, null, null, ref length) != Success || length <= 0)
        {
            return [];
        }

        var buffer = new char[length];
        // The result holds names separated by NUL characters; RemoveEmptyEntries drops the empty
        // entries left by the trailing terminators.
        return SCardListReaders(context, null, buffer, ref length) != Success
            ? []
            : [.. new string(buffer, 0, Math.Min(length, buffer.Length))
                .Split('\0', StringSplitOptions.RemoveEmptyEntries)];
    }

    /// <summary>
    /// The [In, Out] array is copied back after the call, which is how EventState, AtrLength and
    /// Atr reach the caller.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ReaderState
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Reader;
        public nint UserData;
        public uint CurrentState;
        public uint EventState;
        public uint AtrLength;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] Atr;
    }

    [DllImport("winscard.dll")]
    private static extern int SCardEstablishContext(uint scope, nint reserved1, nint reserved2, out nint context);

    [DllImport("winscard.dll")]
    private static extern int SCardReleaseContext(nint context);

    [DllImport("winscard.dll", EntryPoint = "SCardListReadersW", CharSet = CharSet.Unicode)]
    private static extern int SCardListReaders(nint context, string? groups, char[]? readers, ref int length);

    [DllImport("winscard.dll", EntryPoint = "SCardGetStatusChangeW", CharSet = CharSet.Unicode)]
    private static extern int SCardGetStatusChange(nint context, uint timeout, [In, Out] ReaderState[] states, int count);
}
