/*
 * Checks that the cached image and raw image views keep the sprite and texture they already show
 * when their URL gives no image, and that those assets are not destroyed.
 */
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.Tests.PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Common
{
    [Collection(ServerCollection.Name)]
    public class CachedImageViewsTests : UITest
    {
        public CachedImageViewsTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        /// <summary>
        /// A URL that the cache has no image for leaves the shown image and its texture as they are.
        /// </summary>
        [Fact]
        public void AnImageThatDoesNotLoadKeepsTheShownOne()
        {
            var image = UIRect.Create<UICachedImageView>(screen.transform, "image");
            Sprite sprite = UIUtils.CreateSprite(new Texture2D(2, 2));
            image.Sprite = sprite;
            var rawImage = UIRect.Create<UICachedRawImageView>(screen.transform, "rawImage");
            var texture = new Texture2D(2, 2);
            rawImage.Texture = texture;

            // Both views get the same path, which has no image behind it, through a single chained
            // assignment.
            image.Url = rawImage.Url = AppConfig.CdnUrl + "/career/badges/no-such-badge.png";
            FrameRunner.RunFrame();

            Assert.False(image.IsLoaded || rawImage.IsLoaded);
            Assert.Same(sprite, image.Sprite);
            // Unity's overloaded null check is also true for a destroyed object, so this asserts
            // that the old texture was not destroyed.
            Assert.True(sprite.texture != null);
            Assert.Same(texture, rawImage.Texture);
            Assert.True(texture != null);
        }
    }
}
