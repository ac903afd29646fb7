namespace velsaRa.Domain.Tokens.Eid;

/// <summary>
/// Represents an eID card and its associated reader and ATR (Answer to Reset).
/// </summary>
public sealed record EidCard(string ReaderName, byte[] Atr);
