namespace velsaRa.Domain.Guardian;

/// <summary>Асран хамгаалагч шалгахад хэрэглэх хүүхдийн мэдээлэл.</summary>
public sealed record GuardianChild(
    string Etsi,
    string RegNo,
    string Name,
    string BirthDate,
    bool Registered,
    DateTimeOffset? CertNotAfter);
