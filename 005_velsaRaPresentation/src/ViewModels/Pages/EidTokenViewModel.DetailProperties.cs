/*
 * Holds the bindable detail state for an eID token page as pairs of visibility flags and display
 * strings. The CommunityToolkit source generator turns each underscored field into a public
 * property that raises PropertyChanged when its value changes. No field here depends on another,
 * so setting a text never changes its matching Show flag. Each pair must be updated separately.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using velsaRa.Application.Abstractions.Hardware;
using velsaRa.Domain.Entities.EIDCard;
using velsaRa.Domain.Entities.EIDToken;
using velsaRa.Domain.Entities.Events;
using velsaRa.Presentation.Content;
using velsaRa.Presentation.Resources;
using velsaRa.Presentation.ViewModels.Dialogs;
using QRCoder;

namespace velsaRa.Presentation.ViewModels.Pages;

public partial class EidTokenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// The generator derives the property name by dropping the underscore and capitalising, so
    /// _showNoToken becomes ShowNoToken, and bindings must use that name.
    /// </summary>
    [ObservableProperty] private bool _showNoToken;

    [ObservableProperty] private bool _showNoForeignToken;

    [ObservableProperty] private bool _hasToken;

    [ObservableProperty] private bool _isBlankSelected;

    /// <summary>
    /// Strings start as string.Empty rather than null, so bound text elements show nothing until a
    /// value is assigned.
    /// </summary>
    [ObservableProperty] private string _unrecognizedText = string.Empty;

    [ObservableProperty] private bool _isForeignSelected;

    [ObservableProperty] private string _foreignInfoText = string.Empty;

    [ObservableProperty] private string _foreignSerialValue = string.Empty;

    [ObservableProperty] private string _foreignManufacturerValue = string.Empty;

    [ObservableProperty] private string _foreignCertsText = string.Empty;

    [ObservableProperty] private string _serialLabel = string.Empty;

    [ObservableProperty] private string _serialValue = string.Empty;

    [ObservableProperty] private string _manufacturerLabel = string.Empty;

    [ObservableProperty] private string _manufacturerValue = string.Empty;

    [ObservableProperty] private string _issuedOrgLabel = string.Empty;

    [ObservableProperty] private string _issuedOrgValue = string.Empty;

    /// <summary>
    /// This flag is separate from IssuedOrgLabel and IssuedOrgValue above, so those can hold text
    /// while hidden.
    /// </summary>
    [ObservableProperty] private bool _showIssuedOrg;

    [ObservableProperty] private string _orgCheckedOnSignText = string.Empty;

    [ObservableProperty] private bool _showOrgCheckedOnSign;

    [ObservableProperty] private string _retriesText = string.Empty;

    [ObservableProperty] private bool _showNotInitialized;

    [ObservableProperty] private string _notInitializedText = string.Empty;

    [ObservableProperty] private bool _showCertsSection;

    [ObservableProperty] private string _certsHeading = string.Empty;

    [ObservableProperty] private string _noObjectsText = string.Empty;

    [ObservableProperty] private bool _showNoObjects;

    [ObservableProperty] private string _otherObjectsText = string.Empty;

    [ObservableProperty] private bool _showActions;

    /// <summary>
    /// Like every bool here, this starts as false, so the pending-write area stays hidden until it
    /// is set to true.
    /// </summary>
    [ObservableProperty] private bool _showPendingWrite;

    [ObservableProperty] private string _finishWriteLabel = string.Empty;

    [ObservableProperty] private string _pendingWriteText = string.Empty;

    [ObservableProperty] private string _certActionLabel = string.Empty;

    [ObservableProperty] private string _certActionReason = string.Empty;

    [ObservableProperty] private string _testActionLabel = string.Empty;

    [ObservableProperty] private string _testActionReason = string.Empty;
}
