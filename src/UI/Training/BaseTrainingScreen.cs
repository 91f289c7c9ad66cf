/*
 * Base screen for training sessions. Subclasses supply the controller, the menu button, and the
 * optional points and level-up views through abstract factory methods. Awake creates the
 * controller. Initialize builds the child views, wires the menu button to the controller, and
 * gives the controller the notification view's controller. The points and level-up views may be
 * null, and each use checks for that. The menu button is used without a check.
 */
using Sydenor.UI.Training.Notifications;
using Sydenor.Utils;
using PeldaRia.UI;
using System;
using Sydenor.UI.Career;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Training;
using Sydenor.UI.Workout.Career;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Training
{
    public abstract class BaseTrainingScreen : BaseScreen
    {
        protected abstract BaseTrainingScreenController CreateController();

        protected abstract UIButton CreateMenuButton();

        protected abstract BaseTrainingSydenorPointsView CreateSydenorPointsView();
        
        protected abstract LevelUpRenderedTextureModelAnimatorView CreateLevelUpView();

        public BaseTrainingScreenController Controller => controller;

        public bool IsNotificationVisible => notificationView.IsNotificationShown;

        protected override void Awake()
        {
            base.Awake();
            // The controller is created here because Initialize uses it to wire the menu button
            // and notifications.
            controller = CreateController();
        }

        protected override void Start()
        {
            base.Start();
            // Moved to the end of the sibling list so the level-up animation draws above views
            // created later.
            if (levelUpView != null)
                levelUpView.SetAsLastSibling();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // KeepActive is set true for training screens.
            KeepActive = true;
            menuButton = CreateMenuButton();
            menuButton.OnClick.AddListener(Controller.ShowMenu);
            sydenorPointsView = CreateSydenorPointsView();
            if (sydenorPointsView != null)
            {
                sydenorPointsView.name = "sydenorPointsView";
                sydenorPointsView.AllowsCoinAutoRotation = true;
            }
            levelUpView = CreateLevelUpView();
            if (levelUpView != null)
            {
                levelUpView.name = "levelUpView";
                levelUpView.Size = new Vector2(LevelUpViewSize, LevelUpViewSize);
            }
            notificationView = UIRect.Create<TrainingNotificationView>(transform, "notificationView");
            // LayoutNotificationView runs each time a notification is shown, so subclasses can
            // reposition around it.
            notificationView.NotificationShowed = new Action(LayoutNotificationView);
            controller.NotificationController = notificationView.Controller;
            gameObject.AddComponent<MouseCursorScript>();
        }

        public void SetSydenorPoints(int points, float levelProgress, Color currentLevelColor)
        {
            if (sydenorPointsView != null)
                sydenorPointsView.SetProgress(points, levelProgress, currentLevelColor);
        }

        /// <summary>
        /// Reports how long the started animation runs. When there is no level-up view, it reports
        /// 0 and plays nothing.
        /// </summary>
        public void PlayLevelUpAnimation(int id, out float animationDuration)
        {
            if (levelUpView != null)
            {
                // The view is brought to the front again before each play, in case other views
                // were added since Start.
                levelUpView.SetAsLastSibling();
                levelUpView.PlayAnimation(id);
                animationDuration = levelUpView.GetCurrentAnimationLength();
                return;
            }
            animationDuration = 0f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            menuButton.Layout(1f, 0f, 1f, 0f, 0f, 10f, 10f, 0f);
            if (levelUpView != null)
                levelUpView.Center = Size / 2f;
        }

        protected virtual void LayoutNotificationView()
        {
        }

        private const int LevelUpViewSize = 800;
        protected BaseTrainingSydenorPointsView sydenorPointsView;
        protected UIButton menuButton;
        protected BaseTrainingScreenController controller;
        protected TrainingNotificationView notificationView;
        protected LevelUpRenderedTextureModelAnimatorView levelUpView;
    }
}
