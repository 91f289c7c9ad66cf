/*
 * Checks anchor-based placement of a single view and the child layout that views run in the frame
 * after their size changed.
 */
using PeldaRia.UI;
using Sydenor.UI.Login.SignUp;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.PeldaRia.UI
{
    [Collection(ServerCollection.Name)]
    public class LayoutTests : UITest
    {
        [Fact]
        public void AnchorsAndFrameLayoutPlaceViewsAsScreensExpect()
        {
            UIView box = UIRect.Create<UIView>(screen.transform, "box");
            box.Size = new Vector2(100f, 50f);
            // With no parameters the box is centred on the 800 x 600 screen: (800 − 100) / 2 = 350
            // and (600 − 50) / 2 = 275.
            box.Layout();
            Assert.Equal(new Vector2(350f, 275f), box.Position);
            box.Layout(new LayoutParams(0.5f, 1f, 0.5f, 1f, 10f, -20f, 4f, 6f));
            Assert.Equal(new Vector2(406f, 549f), box.Center);
            // Only the placement follows the parameters; the size stays 100 x 50.
            Assert.Equal(new Vector2(100f, 50f), box.Size);

            // Views lay out their children in the frame's LateUpdate after their size changed.
            CountryListViewItem row = UIRect.Create<CountryListViewItem>(screen.transform);
            row.Size = new Vector2(320f, 45f);
            MandatoryDataErrorView error = UIRect.Create<MandatoryDataErrorView>(screen.transform);
            error.Size = new Vector2(1000f, 800f);
            FrameRunner.RunFrame();
            UILabel name = row.GetComponentInChildren<UILabel>();
            UIImage arrow = row.transform.GetChild(row.transform.childCount - 1).GetComponent<UIImage>();
            // In a 320 x 45 row the label starts 22 in and is 260 wide and 23 tall, 11 from the
            // top. The arrow ends at 298 = 320 − 22 and is centred at 22.5, half of 45.
            Assert.Equal(new Vector4(22f, 11f, 260f, 23f), new Vector4(name.Left, name.Top, name.Width, name.Height));
            Assert.Equal(new Vector2(298f, 22.5f), new Vector2(arrow.Right, arrow.CenterY));
            // The buttons are 24 apart, and the margins on either side of the pair are equal
            // within 3 decimals.
            Assert.Equal(24f, error.RetryButton.Left - error.QuitButton.Right);
            Assert.Equal(error.QuitButton.Left, 1000f - error.RetryButton.Right, 3);
        }
    }
}
