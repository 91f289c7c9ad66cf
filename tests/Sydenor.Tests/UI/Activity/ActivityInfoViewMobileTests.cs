using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Activity;
using Sydenor.Tests.PeldaRia.UI;
using Sydenor.UI.Activity;
using Xunit;

namespace Sydenor.Tests.UI.Activity
{
    // In the servers' collection: the engine's frames are shared.
    [Collection(ServerCollection.Name)]
    public class ActivityInfoViewMobileTests : UITest
    {
        /// <summary>
        /// An upload that failed, sent again and waiting to be processed no longer tells of the failure.
        /// </summary>
        [Fact]
        public void APendingUploadAfterAFailureTellsThatItWaits()
        {
            var view = UIRect.Create<ActivityInfoViewMobile>(screen.transform, "activityInfo");
            view.SetImportState(ActivityImportState.Error, "", null, null);
            view.SetImportState(ActivityImportState.Pending, "", null, null);

            string[] texts = view.GetComponentsInChildren<UILabel>().Select(label => label.Text).ToArray();
            Assert.Contains("The activity is waiting to be uploaded.", texts);
            Assert.DoesNotContain("Upload failed", texts);
        }
    }
}
