/*
 * Builds and shows a release notes dialog of localized items, and decides whether it should appear
 * by comparing the running version with the last one recorded in the preference store.
 * ShowIfNewAsync is the gated entry and records the version before calling ShowAsync. ShowAsync
 * rebuilds the dialog on every call and resolves localization from the app's service provider, so
 * it needs the host built and a live XamlRoot.
 */
using velsaRa.Client.Hosting;
using velsaRa.Presentation.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace velsaRa.Client.Services;

/// <summary>
/// "What's new" dialog item list (localization keys).
/// </summary>
internal static class WhatsNew
{
    /// <summary>
    /// Each key is looked up in ShowAsync and becomes one ticked row, in this order.
    /// </summary>
    private static readonly string[] Items =
    [
        "WhatsNew_Item1", "WhatsNew_Item2", "WhatsNew_Item3",
        "WhatsNew_Item4", "WhatsNew_Item5", "WhatsNew_Item6",
        "WhatsNew_Item7", "WhatsNew_Item8", "WhatsNew_Item9",
        "WhatsNew_Item10", "WhatsNew_Item11",
    ];

    private const string LastSeenVersionKey = "whatsNewLastSeenVersion";

    /// <summary>Version text in MAJOR.MINOR.PATCH form (e.g. "1.1.2").</summary>
    private static string CurrentVersion
    {
        get
        {
            string[] parts = AppHost.AssemblyVersion.Split('+')[0].Split('.');
            return parts.Length < 3 ? string.Empty : $"{parts[0]}.{parts[1]}.{parts[2]}";
        }
    }

    /// <summary>
    /// Shows the dialog only when this version's notes were never shown
    /// before; the last seen version is kept in the local preference store.
    /// </summary>
    public static async Task ShowIfNewAsync(XamlRoot root, FlowDirection direction)
    {
        string version = CurrentVersion;
        // An empty version never shows the dialog; any stored value different from the current
        // one, older or newer, does.
        if (version.Length == 0 || PreferenceStore.Read(LastSeenVersionKey) == version)
        {
            return;
        }

        // The version is recorded before the dialog opens, so a dialog that fails or is dismissed
        // is not offered again for this version.
        PreferenceStore.Write(LastSeenVersionKey, version);
        await ShowAsync(root, direction);
    }

    /// <summary>Always shows the dialog.</summary>
    public static async Task ShowAsync(XamlRoot root, FlowDirection direction)
    {
        ILocalizationService localization = App.Services.GetRequiredService<ILocalizationService>();

        // Header row: the running version, then the release date.
        StackPanel header = new() { Spacing = 8 };
        StackPanel versionRow = new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        versionRow.Children.Add(new TextBlock
        {
            Text = "v" + CurrentVersion,
            FontWeight = FontWeights.Bold,
            FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Cascadia Code, Consolas"),
        });
        versionRow.Children.Add(new TextBlock
        {
            Text = "2026.10.24",
            Opacity = 0.7,
            VerticalAlignment = VerticalAlignment.Center,
        });
        header.Children.Add(versionRow);

        // Tick icon + text for each item.
        foreach (string key in Items)
        {
            // The Auto first column fits the icon; the second column takes the remaining width, so
            // long text wraps beside it.
            Grid row = new() { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(new FontIcon
            {
                Glyph = "\uE73E",
                FontSize = 11,
                Margin = new Thickness(0, 3, 0, 0),
            });

            TextBlock text = new()
            {
                Text = localization.GetString(key),
                TextWrapping = TextWrapping.Wrap,
            };
            Grid.SetColumn(text, 1);
            row.Children.Add(text);

            header.Children.Add(row);
        }

        StackPanel content = new() { Spacing = 12, Width = 420 };
        content.Children.Add(new TextBlock
        {
            Text = $"e-ID Mongolia v{CurrentVersion}",
            Opacity = 0.7,
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        // Caps the list height so long notes scroll inside the dialog instead of growing it.
        content.Children.Add(new ScrollViewer { Content = header, MaxHeight = 380 });

        // ContentDialog needs XamlRoot set before ShowAsync on desktop; FlowDirection is passed in
        // so the dialog matches the caller's right-to-left or left-to-right layout.
        ContentDialog dialog = new()
        {
            Title = localization.GetString("WhatsNew_Title"),
            Content = content,
            CloseButtonText = localization.GetString("WhatsNew_Close"),
            DefaultButton = ContentDialogButton.Close,
            XamlRoot = root,
            FlowDirection = direction,
        };
        await dialog.ShowAsync();
    }
}
