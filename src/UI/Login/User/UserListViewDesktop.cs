/*
 * Builds and lays out a page for each user in the list. CreateUserPage creates named children, and
 * LayoutUserPage finds them again by those names, so the two methods must keep the same names. The
 * avatar is covered by a clear button that selects the user, the name sits at the bottom, and a
 * remove button overlaps the avatar's corner.
 */
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    /// <summary>
    /// Each user is a round avatar that logs the user in when clicked, the name under it and a
    /// small remove button at the avatar's top right corner.
    /// </summary>
    public class UserListViewDesktop : UserListViewBase
    {
        private const float AvatarSize = 56;
        private const float RemoveButtonSize = 20;

        protected override UIRect CreateUserPage(Transform parent, UserData user)
        {
            // The page is named after the user's id.
            var page = Create<UIView>(parent, "user" + user.Id);

            var avatar = Create<AvatarView>(page.transform, "avatar");
            avatar.Url = user.AvatarUrl;
            avatar.Size = new Vector2(AvatarSize, AvatarSize);

            // A transparent button of the avatar's size takes the clicks, since the avatar view is
            // not a button.
            var selectButton = ButtonFactory.Create(page.transform);
            selectButton.name = "selectButton";
            selectButton.BackgroundColor = Colors.Clear;
            selectButton.Size = avatar.Size;
            // The id is copied into a local, so the click handlers keep it without holding the
            // user object.
            int userId = user.Id;
            selectButton.OnClick.AddListener(() => SelectUser(userId));

            var nameLabel = LabelFactory.Create(page.transform, user.FirstName, 12);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.UpperCenter;
            nameLabel.Height = 16;

            var removeButton = ButtonFactory.Create(page.transform, "x");
            removeButton.name = "removeButton";
            removeButton.Size = new Vector2(RemoveButtonSize, RemoveButtonSize);
            removeButton.OnClick.AddListener(() => RemoveUser(userId));
            return page;
        }

        /// <summary>
        /// Children are found by the names given in CreateUserPage; renaming one there makes Find
        /// return null here.
        /// </summary>
        protected override void LayoutUserPage(UIRect page)
        {
            var avatar = page.transform.Find("avatar").GetComponent<AvatarView>();
            avatar.Layout(0.5f, 0f, 0.5f, 0f);
            // The select button is moved to the avatar's position so it covers the avatar exactly.
            page.transform.Find("selectButton").GetComponent<UIButton>().Position = avatar.Position;
            var nameLabel = page.transform.Find("nameLabel").GetComponent<UILabel>();
            nameLabel.Width = page.Width;
            nameLabel.Layout(0.5f, 1f, 0.5f, 1f);
            var removeButton = page.transform.Find("removeButton").GetComponent<UIButton>();
            // The button's centre sits 5 units inside the avatar's top right corner (20 / 4), so
            // 15 units of the button overlap the avatar and 5 stick out.
            removeButton.Center = new Vector2(avatar.Right - RemoveButtonSize / 4f, avatar.Top + RemoveButtonSize / 4f);
            // Moved last so it is drawn above the avatar and select button and receives clicks
            // there.
            removeButton.SetAsLastSibling();
        }
    }
}
