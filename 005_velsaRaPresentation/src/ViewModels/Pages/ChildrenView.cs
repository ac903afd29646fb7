/*
 * Lists the children page's two views and the stages of adding a child.
 */
using CommunityToolkit.Mvvm.Input;

namespace velsaRa.Presentation.ViewModels.Pages
{
    public enum ChildrenView
    {
        List,
        Add,
    }

    public enum ChildAddPhase
    {
        Idle,
        Initiating,
        Waiting,
        Success,
        Error,
    }
}
