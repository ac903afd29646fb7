using velsaRa.Application.Abstractions;
using Windows.Storage;

namespace velsaRa.Client.Services;

/// <summary>
/// The running eSign signing mode, behind <see cref="IEsignPreferences"/>: seeded from the persisted choice at construction
/// and flipped by the Settings switch, which persists the new value and raises <see cref="UseTokenChanged"/>.
/// </summary>
public sealed class EsignPreferences : IEsignPreferences
{
    private const string SettingsKey = "esign.useToken";

    private bool _useToken;

    /// <summary>Seeds the running value from the persisted preference, off when none exists.</summary>
    public EsignPreferences()
    {
        _useToken = ReadPersisted() ?? false;
    }

    /// <inheritdoc/>
    public bool UseToken => _useToken;

    /// <inheritdoc/>
    public event EventHandler<bool>? UseTokenChanged;

    /// <inheritdoc/>
    public void SetUseToken(bool value)
    {
        // Setting the current value again returns here, so nothing is written and UseTokenChanged
        // does not fire.
        if (_useToken == value)
        {
            return;
        }

        // The field is set before Persist and the event, so handlers that read UseToken see the
        // new value. The event still fires when the write is dropped.
        _useToken = value;
        Persist(value);
        UseTokenChanged?.Invoke(this, value);
    }

    // ApplicationData throws when the process has no package identity; the preference then reads as absent and writes are dropped.
    private static bool? ReadPersisted()
    {
        try
        {
            // A stored value that is not a bool reads as absent, so the constructor falls back to
            // off.
            return ApplicationData.Current.LocalSettings.Values.TryGetValue(SettingsKey, out var value) && value is bool persisted
                ? persisted
                : null;
        }
        catch (InvalidOperationException)
        {
            return null;
        }
    }

    private static void Persist(bool value)
    {
        try
        {
            ApplicationData.Current.LocalSettings.Values[SettingsKey] = value;
        }
        catch (InvalidOperationException)
        {
        }
    }
}
