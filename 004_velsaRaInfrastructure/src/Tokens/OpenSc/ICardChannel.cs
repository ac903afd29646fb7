using System.Buffers;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// What the enrolment attestation needs from the card: send a command APDU to the applet and get the
/// response back. Kept behind an interface so the wire logic can be unit-tested with a recorded
/// conversation.
/// </summary>
internal interface ICardChannel
{
    /// <summary>Send one command APDU and return the complete response (data + SW1 SW2).</summary>
    byte[] Transmit(byte[] apdu);
}
