using System.Runtime.InteropServices;
using velsaRa.Application.Abstractions;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// A card channel over WinSCard, P/Invoked through <c>winscard.dll</c>. The connection is shared
/// and the exchange runs in a transaction so no other process touches the card mid-APDU; the
/// protocol the reader negotiated is carried through unchanged.
/// </summary>
internal sealed class PcscCardChannel : ICardChannel, IDisposable
{
    private const uint ScopeUser = 0;
    private const uint ShareShared = 2;
    private const uint ProtocolT0 = 1;
    private const uint ProtocolT1 = 2;
    private const uint LeaveCard = 0;
    private const uint ResetCard = 1;
    private const int Success = 0;

    private nint _context;
    private nint _card;
    private readonly uint _protocol;
    private readonly bool _resetOnClose;
    private bool _inTransaction;

    private PcscCardChannel(nint context, nint card, uint protocol, bool resetOnClose)
    {
        _context = context;
        _card = card;
        _protocol = protocol;
        _resetOnClose = resetOnClose;
    }

    /// <summary>Connects to <paramref name="reader"/> and opens a transaction on it.</summary>
    public static PcscCardChannel Open(string reader, bool resetOnClose = false)
    {
        var rc = SCardEstablishContext(ScopeUser, nint.Zero, nint.Zero, out var context);
        // Any nonzero return is a failure; there is no context to release yet, so nothing is
        // cleaned up here.
        if (rc != Success)
        {
            throw Failure("SCardEstablishContext", rc);
        }

        // T=0 or T=1; the protocol the reader negotiated is used for every IoRequest.
        rc = SCardConnect(context, reader, ShareShared, ProtocolT0 | ProtocolT1, out var card, out var protocol);
        if (rc != Success)
        {
            // The card handle was never obtained, so only the context is released before throwing.
            SCardReleaseContext(context);
            throw Failure("SCardConnect", rc);
        }

        // Built before the transaction so Dispose can disconnect and release the context if
        // BeginTransaction fails.
        var channel = new PcscCardChannel(context, card, protocol, resetOnClose);
        rc = SCardBeginTransaction(card);
        if (rc != Success)
        {
            channel.Dispose();
            throw Failure("SCardBeginTransaction", rc);
        }

        // Set only after the transaction is held, so Dispose never ends a transaction that was
        // never begun.
        channel._inTransaction = true;
        return channel;
    }

    public byte[] Transmit(byte[] apdu)
    {
        ArgumentNullException.ThrowIfNull(apdu);

        var response = TransmitOnce(apdu);

        // 61xx, alone or after data: the card has more — issue GET RESPONSE until the tail is
        // delivered.
        if (response.Length < 2 || response[^2] != 0x61)
        {
            return response;
        }

        // Data bytes gathered across GET RESPONSE rounds; each round's status word is stripped
        // before appending.
        var remaining = new List<byte>();
        // At most 16 rounds, so a card that keeps answering 61xx cannot loop forever.
        for (var guard = 0; guard < 16 && response.Length >= 2 && response[^2] == 0x61; guard++)
        {
            remaining.AddRange(response[..^2]);
            // GET RESPONSE with Le set to the xx byte the card reported, e.g. 61 10 asks for 0x10
            // bytes.
            response = TransmitOnce([0x00, 0xC0, 0x00, 0x00, response[^1]]);
        }

        // The last response keeps its status word, so the result ends with the final SW1 SW2.
        remaining.AddRange(response);
        return remaining.ToArray();
    }

    private byte[] TransmitOnce(byte[] apdu)
    {
        var send = new IoRequest { Protocol = _protocol, PciLength = (uint)Marshal.SizeOf<IoRequest>() };
        var buffer = new byte[258 + 2];     // 256-byte response plus its status word, with a margin
        var length = buffer.Length;
        var rc = SCardTransmit(_card, ref send, apdu, apdu.Length, nint.Zero, buffer, ref length);
        if (rc != Success)
        {
            throw Failure("SCardTransmit", rc);
        }

        // Length is clamped to the buffer in case the reported length is larger than what was
        // allocated.
        var response = buffer[..Math.Min(length, buffer.Length)];
        // The working buffer is wiped so response bytes do not linger in it after the copy is
        // returned.
        Array.Clear(buffer);
        return response;
    }

    public void Dispose()
    {
        // The same disposition applies both to ending the transaction and to disconnecting.
        var disposition = _resetOnClose ? ResetCard : LeaveCard;
        // Handles are zeroed after release, so calling Dispose twice is harmless.
        if (_card != nint.Zero)
        {
            if (_inTransaction)
            {
                SCardEndTransaction(_card, disposition);
            }

            _inTransaction = false;
            SCardDisconnect(_card, disposition);
            _card = nint.Zero;
        }

        if (_context != nint.Zero)
        {
            SCardReleaseContext(_context);
            _context = nint.Zero;
        }
    }

    /// <summary>
    /// These codes are reported as TokenNotFound; every other code is reported as a Card
    /// error.
    /// </summary>
    private static EidTokenException Failure(string call, int rc) => (uint)rc switch
    {
        0x80100009 or 0x8010000C or 0x80100017 or 0x8010002E or 0x80100069 =>
            new EidTokenException(EidTokenError.TokenNotFound, $"{call}: 0x{rc:X8}"),
        _ => new EidTokenException(EidTokenError.Card, $"{call}: 0x{rc:X8}"),
    };

    // SCARD_IO_REQUEST.
    private struct IoRequest
    {
        public uint Protocol;
        public uint PciLength;
    }

    [DllImport("winscard.dll")]
    private static extern int SCardEstablishContext(uint scope, nint reserved1, nint reserved2, out nint context);

    [DllImport("winscard.dll")]
    private static extern int SCardReleaseContext(nint context);

    [DllImport("winscard.dll", EntryPoint = "SCardConnectW", CharSet = CharSet.Unicode)]
    private static extern int SCardConnect(
        nint context, string reader, uint shareMode, uint preferredProtocols,
        out nint card, out uint activeProtocol);

    [DllImport("winscard.dll")]
    private static extern int SCardBeginTransaction(nint card);

    [DllImport("winscard.dll")]
    private static extern int SCardEndTransaction(nint card, uint disposition);

    [DllImport("winscard.dll")]
    private static extern int SCardDisconnect(nint card, uint disposition);

    [DllImport("winscard.dll")]
    private static extern int SCardTransmit(
        nint card, ref IoRequest sendPci, byte[] sendBuffer, int sendLength,
        nint recvPci, byte[] recvBuffer, ref int recvLength);
}
