using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    /// <summary>
    /// Horizontal list of the remembered users, one page per user. VisiblePageCount pages share the
    /// view's width, each page keeping PageInsets free inside its edges; more pages scroll.
    /// </summary>
    public abstract class UserListViewBase : UIScrollView
    {
        private readonly List<UIRect> pages = new List<UIRect>();

        private int visiblePageCount = 1;

        private Insets pageInsets = Insets.zero;

        /// <summary>
        /// Raised with the id of the user picked to log in.
        /// </summary>
        public Action<int> UserSelected;

        /// <summary>
        /// Raised with the id of the user whose remember-me was removed, after the list reloaded.
        /// </summary>
        public Action<int> UserRemoved;

        public int PageCount => pages.Count;

        public int VisiblePageCount
        {
            get => visiblePageCount;
            set
            {
                visiblePageCount = value;
                NeedsLayoutChildren = true;
            }
        }

        public Insets PageInsets
        {
            get => pageInsets;
            set
            {
                pageInsets = value;
                NeedsLayoutChildren = true;
            }
        }

        /// <summary>
        /// Creates the page showing one user, under parent. Subclasses call SelectUser and
        /// RemoveUser from its buttons.
        /// </summary>
        protected abstract UIRect CreateUserPage(Transform parent, UserData user);

        /// <summary>
        /// Places the children of a user page once the page has its size.
        /// </summary>
        protected abstract void LayoutUserPage(UIRect page);

        /// <summary>
        /// Rebuilds the pages from the users the login manager remembers.
        /// </summary>
        public void ReloadUsers()
        {
            foreach (UIRect page in pages)
            {
                page.Active = false;
                Destroy(page.gameObject);
            }
            pages.Clear();
            var loginManager = IoC.Get<ILoginManager>() as LoginManager;
            if (loginManager != null)
            {
                foreach (UserData user in loginManager.GetRememberedUsers())
                {
                    pages.Add(CreateUserPage(Content.transform, user));
                }
            }
            NeedsLayoutChildren = true;
        }

        protected void SelectUser(int userId)
        {
            UserSelected?.Invoke(userId);
        }

        protected void RemoveUser(int userId)
        {
            IoC.Get<ILoginManager>().RemoveRememberMe(userId);
            ReloadUsers();
            UserRemoved?.Invoke(userId);
        }

        protected override void Initialize()
        {
            base.Initialize();
            Horizontal = true;
            Vertical = false;
            VerticalScrollBar.Active = false;
            HorizontalScrollBar.Active = false;
            ReloadUsers();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float pageWidth = Viewport.Width / Mathf.Max(1, visiblePageCount);
            float pageHeight = Viewport.Height;
            Content.Size = new Vector2(pageWidth * pages.Count, pageHeight);
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Size = new Vector2(pageWidth - pageInsets.leftRight, pageHeight - pageInsets.topBottom);
                pages[i].Position = new Vector2(pageWidth * i + pageInsets.left, pageInsets.top);
                LayoutUserPage(pages[i]);
            }
        }
    }
}
