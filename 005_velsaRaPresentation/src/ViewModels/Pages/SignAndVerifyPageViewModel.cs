using CommunityToolkit.Mvvm.Input;
using velsaRa.Domain.Billing;
using velsaRa.Domain.Stamping;
using velsaRa.Presentation.Services;
using velsaRa.Presentation.ViewModels.Base;

namespace velsaRa.Presentation.ViewModels.Pages
{
    /// <summary>
    /// Who or what a document is signed as.
    /// </summary>
    public enum SignerKind
    {
        Personal,
        Organization,
        Token,
    }

    /// <summary>
    /// Progress of loading stamp placement; Unavailable is distinct from an idle state.
    /// </summary>
    public enum StampPlacementState
    {
        Idle,
        Loading,
        Ready,
        Unavailable,
    }

    /// <summary>
    /// Verification progress; Failed and Done are both end states.
    /// </summary>
    public enum SignatureVerifyPhase
    {
        Idle,
        Checking,
        Failed,
        Done,
    }
}
