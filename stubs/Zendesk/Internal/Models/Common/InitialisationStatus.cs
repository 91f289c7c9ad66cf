// Stand-in for the Zendesk SDK's InitialisationStatus: how far the help-desk SDK has got in starting.
namespace Zendesk.Internal.Models.Common
{
    public enum InitialisationStatus
    {
        NotStarted = 0,
        Initialised = 2
    }
}
