/*
 * Lists the token sheets a page can show, plus None.
 */
using velsaRa.Application.Abstractions;

namespace velsaRa.Presentation.ViewModels.Pages
{
    public enum TokenSheet
    {
        None,
        Certificate,
        Test,
        Pin,
        Format,
    }
}
