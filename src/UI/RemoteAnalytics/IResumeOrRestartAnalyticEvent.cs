using System.Threading.Tasks;

namespace Sydenor.UI.RemoteAnalytics
{
    /// <summary>
    /// Builder of the event telling what the rider chose in the resume-or-restart dialog.
    /// </summary>
    public interface IResumeOrRestartAnalyticEvent
    {
        public enum ResumeOrRestartChoice
        {
            Resume,
            FromStart,
            Timeout
        }

        IResumeOrRestartAnalyticEvent WithUserChoice(ResumeOrRestartChoice resumeOrRestartChoice);

        Task SendAsync();
    }
}
