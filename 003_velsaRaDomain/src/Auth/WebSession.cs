namespace velsaRa.Domain.Auth;

/// <summary>The signed-in portal session: its bearer token and who it belongs to.</summary>
public sealed record WebSession(string? Token, string? UserId = null, string? FullName = null, string? NationalId = null);
