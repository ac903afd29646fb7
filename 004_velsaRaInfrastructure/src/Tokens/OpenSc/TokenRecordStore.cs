using System.Text.Json;
using velsaRa.Application.Abstractions;
using velsaRa.Domain.Tokens.Eid;

namespace velsaRa.Infrastructure.Tokens.OpenSc;

/// <summary>
/// Persists the two pieces of state a token needs across attempts: an interrupted issuance
/// (<see cref="TokenPendingIssuance"/>) and which organization issued a token
/// (<see cref="TokenIssuer"/>).
///
/// Both are keyed by the card serial the record was read from, so a card never inherits the
/// state of another's.
/// </summary>
public sealed class TokenRecordStore : ITokenRecordStore
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly string _path;
    private readonly object _gate = new();

    public TokenRecordStore(string path)
    {
        _path = path;
    }

    /// <summary>Per-user location under LocalApplicationData.</summary>
    public static string DefaultPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "velsaRa", "token-records.json");

    public TokenPendingIssuance? Pending(string serial, DateTimeOffset now)
    {
        lock (_gate)
        {
            // Every operation reloads the file under the lock, so there is no in-memory cache to
            // go stale.
            var data = Load();
            if (!data.Pending.TryGetValue(serial, out var record))
            {
                return null;
            }

            if (record.IsLive(now))
            {
                return record;
            }

            // Past its recoverable window.
            data.Pending.Remove(serial);
            Store(data);
            return null;
        }
    }

    public void SavePending(TokenPendingIssuance record)
    {
        ArgumentNullException.ThrowIfNull(record);

        lock (_gate)
        {
            var data = Load();

            // Drop anything already past its window rather than letting it accumulate.
            foreach (var stale in data.Pending
                         .Where(p => !p.Value.IsLive(DateTimeOffset.UtcNow))
                         .Select(p => p.Key)
                         .ToList())
            {
                data.Pending.Remove(stale);
            }

            // At most one pending issuance is kept per serial; a newer one replaces it.
            data.Pending[record.TokenSerial] = record;
            Store(data);
        }
    }

    public void ClearPending(string serial)
    {
        lock (_gate)
        {
            var data = Load();
            if (data.Pending.Remove(serial))
            {
                Store(data);
            }
        }
    }

    public TokenIssuer? Issuer(string serial)
    {
        lock (_gate)
        {
            return Load().Issuers.TryGetValue(serial, out var entry)
                ? entry.Organization is { } org ? TokenIssuer.For(org) : TokenIssuer.Personal
                : null;
        }
    }

    public void RememberIssuer(TokenIssuer issuer, string serial)
    {
        ArgumentNullException.ThrowIfNull(issuer);

        lock (_gate)
        {
            var data = Load();
            data.Issuers[serial] = new IssuerEntry(issuer.Organization);
            Store(data);
        }
    }

    private Records Load()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<Records>(File.ReadAllText(_path), Json) ?? new Records()
                : new Records();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable or corrupt file reads as empty, and the next Store overwrites it.
            return new Records();
        }
    }

    private void Store(Records data)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            var tmp = _path + ".tmp";
            // The file is written to a temp file and then moved over the target, so a crash never
            // leaves a half-written file.
            File.WriteAllText(tmp, JsonSerializer.Serialize(data, Json));
            File.Move(tmp, _path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A lost record costs a re-entered PIN (or a re-asked organization), not the operation.
        }
    }

    internal sealed class Records
    {
        /// <summary>
        /// Serials are compared ordinally, so lookups are case-sensitive.
        /// </summary>
        public Dictionary<string, TokenPendingIssuance> Pending { get; set; } =
            new(StringComparer.Ordinal);

        public Dictionary<string, IssuerEntry> Issuers { get; set; } = new(StringComparer.Ordinal);
    }

    internal sealed record IssuerEntry(TokenOrganization? Organization);
}
