/*
 * Holds one token's provider, identity and device details as an immutable, value-compared row.
 */
namespace velsaRa.Presentation.ViewModels.Pages;

public sealed record TokenRow(string ProviderId, string TokenId, string Label, string Backend, string Manufacturer, string Model, string SerialNumber);
