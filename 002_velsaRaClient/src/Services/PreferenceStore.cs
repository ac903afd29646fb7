/*
 * Stores string preferences by key. It tries the packaged app's local settings first, and when
 * that store throws it falls back to a JSON dictionary file in the user's local application data
 * folder. Read and Write hold the same lock, so in-process calls never interleave a file
 * read-modify-write. A failing file read returns null, and a failing file write is dropped without
 * notice.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using Windows.Storage;
#pragma warning disable CA1031 // storage failures are contained at this boundary

namespace velsaRa.Client.Services;

/// <summary>
/// A string preference store: <c>ApplicationData.Current</c> local settings where the process has package identity, and a
/// one-file JSON fallback where it does not (there <c>ApplicationData.Current</c> throws).
/// </summary>
internal static class PreferenceStore
{
    private static readonly object Gate = new();
    private static readonly string PathName = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "velsaRa", "preferences.json");

    /// <summary>The stored value, or null: ApplicationData first, else the JSON file.</summary>
    public static string? Read(string key)
    {
        lock (Gate)
        {
            try
            {
                // A key found in settings wins even when its value is null; null is then returned
                // without consulting the file.
                if (ApplicationData.Current.LocalSettings.Values.TryGetValue(key, out var value))
                {
                    return value?.ToString();
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException or NotImplementedException or COMException)
            {
            }

            try
            {
                // A missing file, a JSON null body, or a key absent from the dictionary all read
                // as null.
                return File.Exists(PathName)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PathName))?.GetValueOrDefault(key)
                    : null;
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                return null;
            }
        }
    }

    /// <summary>Writes the value, same two-arm order as <see cref="Read"/>.</summary>
    public static void Write(string key, string value)
    {
        lock (Gate)
        {
            try
            {
                ApplicationData.Current.LocalSettings.Values[key] = value;
                // A successful settings write returns here, so the file is only touched when
                // settings are unavailable.
                return;
            }
            catch (Exception ex) when (ex is InvalidOperationException or NotImplementedException or COMException)
            {
            }

            try
            {
                Dictionary<string, string> map;
                try
                {
                    map = File.Exists(PathName)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PathName)) ?? []
                        : [];
                }
                catch (JsonException)
                {
                    // An unparsable file starts a fresh map, so the rewritten file holds only this
                    // key.
                    map = [];
                }

                map[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(PathName)!);
                // The value is written to a temporary file first and then moved over the target,
                // so a failure while writing leaves the existing file intact.
                var temp = PathName + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(map));
                File.Move(temp, PathName, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }
}
