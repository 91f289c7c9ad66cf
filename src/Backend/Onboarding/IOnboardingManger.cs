/*
 * Builds a version-1 segmentation form and sends an answered form asynchronously. It also records
 * completion of the dashboard tutorial and the ride tutorial.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Onboarding
{
    public interface IOnboardingManger
    {
        BasicSegmentationAnswersFormV1 CreateSegmentationFormV1();
        Task SendSegmentationAnswers(ISegmentationAnswersForm answeredForm);

        Task SaveDashboardTutorialCompleted();
        Task SaveRideTutorialCompleted();
    }
}
