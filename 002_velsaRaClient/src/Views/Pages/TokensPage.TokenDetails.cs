/*
 * Connects the token page's detail elements to properties under ViewModel.Eid in code, binding
 * each element's text, visibility, open state or items to one Eid path. The two apply methods
 * cover the foreign token section and the labels of the inserted token. Both go through Bind,
 * which uses ViewModel as each binding's source, and LookupConverter, which looks up converters by
 * key in the page's resources and then the application's.
 */
using velsaRa.Client.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace velsaRa.Client.Views.Pages;

public sealed partial class TokensPage
{
    /// <summary>Binds the foreign token section to ViewModel.Eid.</summary>
    private void ApplyForeignTokenBindings(
        AppCard noForeignTokenCard,
        ItemsRepeater foreignCardsRepeater,
        AppCard foreignTokenCard,
        InfoBar foreignInfoBar,
        TextBlock foreignCertsHeading,
        TextBlock foreignCertsText,
        TextBlock foreignManufacturerLabel,
        TextBlock foreignManufacturerValue,
        TextBlock foreignSerialLabel,
        TextBlock foreignSerialValue,
        TextBlock foreignErrorText)
    {
        var boolToVisibility = LookupConverter("BoolToVisibilityConverter");
        var nonEmptyToVisibility = LookupConverter("StringNonEmptyToVisibilityConverter");

        Bind(noForeignTokenCard, UIElement.VisibilityProperty, "Eid.ShowNoForeignToken", boolToVisibility);
        // OneTime sets ItemsSource once, so a later replacement of the ForeignCards object is not
        // picked up.
        Bind(foreignCardsRepeater, ItemsRepeater.ItemsSourceProperty, "Eid.ForeignCards", null, BindingMode.OneTime);
        Bind(foreignTokenCard, UIElement.VisibilityProperty, "Eid.IsForeignSelected", boolToVisibility);
        // IsOpen takes the bool directly with no converter, so the info bar opens exactly when the
        // foreign token card is visible.
        Bind(foreignInfoBar, InfoBar.IsOpenProperty, "Eid.IsForeignSelected");
        Bind(foreignInfoBar, InfoBar.MessageProperty, "Eid.ForeignInfoText");
        Bind(foreignCertsHeading, TextBlock.TextProperty, "Eid.CertsHeading");
        Bind(foreignCertsText, TextBlock.TextProperty, "Eid.ForeignCertsText");
        Bind(foreignManufacturerLabel, TextBlock.TextProperty, "Eid.ManufacturerLabel");
        Bind(foreignManufacturerValue, TextBlock.TextProperty, "Eid.ForeignManufacturerValue");
        Bind(foreignSerialLabel, TextBlock.TextProperty, "Eid.SerialLabel");
        Bind(foreignSerialValue, TextBlock.TextProperty, "Eid.ForeignSerialValue");
        Bind(foreignErrorText, TextBlock.TextProperty, "Eid.ErrorText");
        // The same ErrorText path drives text and visibility, so an empty message hides the
        // element instead of leaving a blank line.
        Bind(foreignErrorText, UIElement.VisibilityProperty, "Eid.ErrorText", nonEmptyToVisibility);
    }

    /// <summary>Binds the shared labels of the inserted token's details to ViewModel.Eid.</summary>
    private void ApplyTokenDetailBindings(
        TextBlock certsHeading,
        TextBlock manufacturerLabel,
        TextBlock serialLabel,
        TextBlock errorText)
    {
        var nonEmptyToVisibility = LookupConverter("StringNonEmptyToVisibilityConverter");

        Bind(certsHeading, TextBlock.TextProperty, "Eid.CertsHeading");
        Bind(manufacturerLabel, TextBlock.TextProperty, "Eid.ManufacturerLabel");
        Bind(serialLabel, TextBlock.TextProperty, "Eid.SerialLabel");
        Bind(errorText, TextBlock.TextProperty, "Eid.ErrorText");
        Bind(errorText, UIElement.VisibilityProperty, "Eid.ErrorText", nonEmptyToVisibility);
    }

    /// <summary>
    /// With no converter the raw property value is passed through; OneWay lets view model changes
    /// update the element without writing edits back.
    /// </summary>
    private void Bind(FrameworkElement target, DependencyProperty property, string path, IValueConverter converter = null, BindingMode mode = BindingMode.OneWay)
    {
        // Setting Source explicitly makes the path resolve against ViewModel no matter what the
        // element's DataContext is.
        target.SetBinding(property, new Binding
        {
            Source = ViewModel,
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter,
        });
    }

    private IValueConverter LookupConverter(string key)
    {
        // The page's resources are checked first, so a key defined there wins over an
        // application-wide one with the same name.
        return (IValueConverter)(Resources.ContainsKey(key)
            ? Resources[key]
            : Microsoft.UI.Xaml.Application.Current.Resources[key]);
    }
}
