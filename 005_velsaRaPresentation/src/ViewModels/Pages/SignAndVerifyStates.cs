/*
 * Defines states for loading stamp placement and phases of checking a signature.
 */
using CommunityToolkit.Mvvm.Input;
using velsaRa.Presentation.Services;

namespace velsaRa.Presentation.ViewModels.Pages
{
    public enum StampPlacementState
    {
        Idle,
        Loading,
        Ready,
        Unavailable,
    }

    public enum SignatureVerifyPhase
    {
        Idle,
        Checking,
        Failed,
        Done,
    }
}
