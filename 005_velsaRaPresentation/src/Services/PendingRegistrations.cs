using System.Text.Json;
using velsaRa.Domain.Pades;

namespace velsaRa.Presentation.Services;

/// <summary>
/// Signature registrations the portal has not taken yet, kept in the user's local app data
/// (velsaRa\pending-registrations.json) until a retry registers them. A registration is known by
/// the hash of its signed output.
/// </summary>
public sealed class PendingRegistrations
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly string _path;
    private readonly object _gate = new();

    public PendingRegistrations()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velsaRa"))
    {
    }

    public PendingRegistrations(string folder) => _path = Path.Combine(folder, "pending-registrations.json");

    public IReadOnlyList<PdfSignatureRegistration> All
    {
        get { lock (_gate) return Read(); }
    }

    public int Count => All.Count;

    public void Add(PdfSignatureRegistration registration)
    {
        lock (_gate)
        {
            var list = Read();
            list.RemoveAll(r => r.OutSha256 == registration.OutSha256);
            list.Add(registration);
            Write(list);
        }
    }

    public void Remove(PdfSignatureRegistration registration)
    {
        lock (_gate)
        {
            var list = Read();
            if (list.RemoveAll(r => r.OutSha256 == registration.OutSha256) > 0)
                Write(list);
        }
    }

    private List<PdfSignatureRegistration> Read()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<List<PdfSignatureRegistration>>(File.ReadAllBytes(_path), Json) ?? []
                : [];
        }
        catch (JsonException)
        {
            // A damaged file holds nothing usable; the next write replaces it.
            return [];
        }
    }

    private void Write(List<PdfSignatureRegistration> list)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var tmp = _path + ".part";
        File.WriteAllBytes(tmp, JsonSerializer.SerializeToUtf8Bytes(list, Json));
        File.Move(tmp, _path, overwrite: true);
    }
}
