/*
 * Maps an organization role to a ComboBox SelectedIndex and back for a two-way binding.
 */
using Microsoft.UI.Xaml.Data;
using velsaRa.Domain.Org;

namespace velsaRa.Client.Converters;

/// <summary>
/// OrgRole (Member=0, Admin=1) to/from the role ComboBox index.
/// </summary>
public sealed class OrgRoleIndexConverter : IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, string language)
    {
        return value is OrgRole role && role == OrgRole.Admin ? 1 : 0;
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, string language)
    {
        // Any index but 1, including -1 for no selection, reads back as Member.
        return value is int index && index == 1 ? OrgRole.Admin : OrgRole.Member;
    }
}
