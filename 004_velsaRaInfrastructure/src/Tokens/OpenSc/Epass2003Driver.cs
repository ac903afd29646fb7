using velsaRa.Application.Abstractions;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// The two card commands OpenSC's PKCS#11 interface does not offer for the ePass2003: reading the
/// PIN and PUK retry counters (VERIFY without data, answered 63Cx) and unblocking the user PIN
/// with the PUK (RESET RETRY COUNTER). References follow the PKCS#15 one-PIN profile: user PIN 1, PUK 2.
/// </summary>
internal sealed class Epass2003Driver
{
    private const byte UserPin = 0x01, Puk = 0x02;
    private readonly ICardChannel _channel;

    public Epass2003Driver(ICardChannel channel) => _channel = channel;

    /// <summary>Tries left for the PIN and the PUK; null when the card does not tell.</summary>
    public (int? pin, int? puk) Retries() => (Tries(UserPin), Tries(Puk));

    /// <summary>Sets <paramref name="newPin"/> after the PUK verifies; a wrong PUK reports the tries left.</summary>
    public void UnblockUserPin(string puk, string newPin)
    {
        var pukBytes = System.Text.Encoding.UTF8.GetBytes(puk);
        var pinBytes = System.Text.Encoding.UTF8.GetBytes(newPin);
        var response = _channel.Transmit([0x00, 0x2C, 0x00, UserPin, (byte)(pukBytes.Length + pinBytes.Length), .. pukBytes, .. pinBytes]);
        var (sw1, sw2) = (response[^2], response[^1]);
        if (sw1 == 0x90 && sw2 == 0x00) return;
        throw (sw1, sw2) switch
        {
            (0x63, >= 0xC0) when (sw2 & 0x0F) > 0 => new EidTokenException(EidTokenError.PukIncorrect, null, null, null, null, null, sw2 & 0x0F),
            (0x63, >= 0xC0) or (0x69, 0x83) => new EidTokenException(EidTokenError.PukBlocked),
            (0x67, _) or (0x6A, 0x80) => new EidTokenException(EidTokenError.PinLengthInvalid),
            _ => new EidTokenException(EidTokenError.Card, $"RESET RETRY COUNTER: {sw1:X2}{sw2:X2}"),
        };
    }

    private int? Tries(byte reference)
    {
        var response = _channel.Transmit([0x00, 0x20, 0x00, reference]);
        if (response.Length < 2) return null;
        var (sw1, sw2) = (response[^2], response[^1]);
        return (sw1, sw2) switch
        {
            (0x63, >= 0xC0) => sw2 & 0x0F,
            (0x69, 0x83) => 0,
            _ => null,
        };
    }
}
