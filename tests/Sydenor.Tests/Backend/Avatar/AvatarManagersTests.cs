/*
 * Exercises the avatar managers against the fake server for the signed-in test account. The
 * account lists its presets, wears one with a colour, recolours one part and swaps another, and
 * the categories and their parts are listed. AvatarInfoManager takes the HTTP manager, token
 * provider, clock and the user's id. AvatarPartsManager needs only the clock.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using Xunit;

namespace Sydenor.Tests.Backend.Avatar
{
    [Collection(ServerCollection.Name)]
    public class AvatarManagersTests
    {
        public AvatarManagersTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        /// <summary>
        /// Nothing in the program creates the avatar managers yet; they are built from the
        /// container's services as their constructors ask.
        /// </summary>
        [Fact]
        public async Task APresetIsWornAPartRecolouredAndSwappedAndCategoriesAndPartsAreListed()
        {
            SimpleContainer container = TestBackend.Start();
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var now = container.GetInstance<ICurrentDateTimeProvider>();
            // The user id is passed in, so this manager reads and changes only that user's avatar.
            var avatar = new AvatarInfoManager(container.GetInstance<HttpRequestManager>(), container.GetInstance<IOAuthTokenProvider>(), now, user.Id);

            Assert.Equal(new[] { "preset-road", "preset-tt" }, (await avatar.GetAllUserAvatarPresetsAsync()).Select(p => p.Id));
            // Wearing a preset returns the new setup; the colour given becomes the user colour and
            // the preset's parts become the current ones.
            UserAvatarSetup worn = await avatar.SetUserAvatarPresetAsync("preset-tt", "#E53935");
            Assert.Equal("#E53935", worn.UserColor);
            Assert.Equal(new[] { "helmet-aero", "jersey-stripes", "bike-tt" }, (await avatar.GetCurrentUserAvatarSetupAsync()).Parts.Select(p => p.Id));

            // Recolouring keeps the part list and its order and changes only that part's colour.
            UserAvatarSetup recoloured = await avatar.UpdateUserAvatarPartAsync("jersey-stripes", "#FDD835");
            Assert.Equal("#FDD835", recoloured.Parts.Single(p => p.Id == "jersey-stripes").Color);
            // Setting a part from the helmet category removes the current helmet and appends the
            // new one last, while the jersey keeps its recoloured value.
            UserAvatarSetup swapped = await avatar.SetUserAvatarPartAsync("helmet-road", "#000000");
            Assert.Equal(new[] { "jersey-stripes:#FDD835", "bike-tt:#000000", "helmet-road:#000000" }, swapped.Parts.Select(p => p.Id + ":" + p.Color));

            Assert.Equal(new[] { "helmet", "jersey", "bike" }, (await avatar.GetAllAvatarCategoryAsync()).Select(c => c.Id));
            AvatarCategoryPart stripes = (await avatar.GetUserAvatarCategoryPartsAsync("jersey")).Last();
            // A tuple compares id, gradient flag and colour count in a single assert.
            Assert.Equal(("jersey-stripes", true, 2), (stripes.Id, stripes.ColorGradient, stripes.Colors.Count));
            // The parts list comes from a separate manager with no user, so compatibility is the
            // same for every account.
            PartDetail[] parts = await new AvatarPartsManager(now).GetAllAvailablePartsAsync();
            Assert.Equal(new[] { "helmet-aero" }, parts.Single(p => p.Id == "bike-tt").CompatibleParts);
        }
    }
}
