using System.Text.Json;
using velsaRa.Application.Abstractions;
using velsaRa.Application.Demo;
using velsaRa.Domain.Auth;

namespace velsaRa.Infrastructure.Auth;

/// <summary>
/// The signed-in portal session, in memory and in a JSON file in the user's local app data, so a
/// restart keeps the person signed in until the portal says otherwise.
/// </summary>
public sealed class WebSessionStore : IWebSessionStore
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly string _path;
    private readonly object _gate = new();
    private WebSession? _current;

    public WebSessionStore(string path)
    {
        _path = path;
        try
        {
            _current = File.Exists(path) ? JsonSerializer.Deserialize<WebSession>(File.ReadAllText(path), Json) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // An unreadable copy counts as signed out.
            _current = null;
        }
    }

    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velsaRa", "session.json");

    public WebSession? Current
    {
        get { lock (_gate) return _current; }
    }

    public event EventHandler<WebSession?>? Changed;

    /// <summary>Makes <paramref name="session"/> current (after an approved sign-in) and keeps it on disk, unless in demo mode.</summary>
    public void Set(WebSession session)
    {
        lock (_gate)
        {
            _current = session;
            if (!DemoMode.IsActive)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                File.WriteAllText(_path, JsonSerializer.Serialize(session, Json));
            }
        }
        Changed?.Invoke(this, session);
    }

    public Task ExpireAsync(CancellationToken ct = default)
    {
        lock (_gate)
        {
            if (_current is null && !File.Exists(_path)) return Task.CompletedTask;
            _current = null;
            // A demo session was never written.
            if (File.Exists(_path)) File.Delete(_path);
        }
        Changed?.Invoke(this, null);
        return Task.CompletedTask;
    }
}

/// <summary>The signed-in person's profile, fetched once per session; cleared on sign-out and expiry.</summary>
public sealed class SessionIdentityCache : ISessionIdentityCache
{
    private UserProfile? _profile;

    public UserProfile? Profile
    {
        get => Volatile.Read(ref _profile);
        set => Volatile.Write(ref _profile, value);
    }

    public void Clear() => Profile = null;
}
