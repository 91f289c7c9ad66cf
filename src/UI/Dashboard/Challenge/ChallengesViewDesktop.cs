/*
 * Shows challenges as horizontally paged cards, with previous/next arrows, a page indicator below,
 * and a waiting overlay over the pager. UpdateView reuses existing ChallengeView pages, creates
 * missing ones and removes extra ones, and can put a trial challenge page at index 0. The
 * freshlyUpdated flag makes the next LayoutChildren jump to CurrentScrolledPage once the pages
 * exist. Scrolling keeps pageControl in step with the pager.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewDesktop : ChallengesViewBase
    {
        private const string PreviousButtonIcon = "Images/Icons/arrow-left";
        private const string NextButtonIcon = "Images/Icons/arrow-right";

        public UIPageView PageView { get; private set; }

        public UIButton PreviousButton { get; private set; }

        public UIButton NextButton { get; private set; }

        private UIPageControl pageControl;

        private bool freshlyUpdated = false;

        public int CurrentScrolledPage { get; set; } = 0;

        protected override void Initialize()
        {
            base.Initialize();
            PageView = UIRect.Create<UIPageView>(transform);
            PageView.SetCornerRadius(16);
            PageView.MaskChildren = true;
            PageView.OnValueChanged.AddListener(OnPageViewScroll);

            pageControl = UIRect.Create<UIPageControl>(transform);

            PreviousButton = UIRect.Create<UIButton>(PageView.transform, "PreviousButton");
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2(24f, 48f);
            // The hit area is 1.5 times the 24×48 icon, so 36×72.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>(PreviousButtonIcon);
            PreviousButton.Image.Color = Colors.White25;
            PreviousButton.CornerRadius = Vector4.one * 10;
            PreviousButton.OnClick.AddListener(PageView.ShowPreviousPage);

            NextButton = UIRect.Create<UIButton>(PageView.transform, "NextButton");
            NextButton.AddComponent<MouseOverPointer>();
            // Sized in three steps, which ends with the same 36×72 hit area and 24×48 icon as
            // PreviousButton.
            NextButton.Size = new Vector2(24f, 48f);
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = NextButton.Size;
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>(NextButtonIcon);
            NextButton.Image.Color = Colors.White25;
            NextButton.CornerRadius = Vector4.one * 10;
            NextButton.OnClick.AddListener(PageView.ShowNextPage);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(PageView);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            PageView.Width = Width;
            // The bottom 32 units are reserved, and pageControl gets exactly that height (Height
            // minus PageView.Height).
            PageView.Height = Height - 32f;
            PageView.Position = Vector2.zero;

            pageControl.Width = Width;
            pageControl.Height = Height - PageView.Height;
            pageControl.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, PageView.Bottom, 0f, 0f);

            PreviousButton.Layout(0f, 0.5f, 0f, 0.5f, 10f, 0f, 0f, 0f);
            NextButton.Layout(1f, 0.5f, 1f, 0.5f, 0f, 0f, 10f, 0f);
            // Runs once per update, inside a layout pass, after UpdateView has built the pages;
            // then the pager is scrolled back to its top.
            if (freshlyUpdated)
            {
                PageView.ShowPage(CurrentScrolledPage);
                PageView.ContentOffsetY = 0f;
                freshlyUpdated = false;
            }
        }

        /// <summary>
        /// challengeId is ignored here; a single indicator covers the whole page view.
        /// </summary>
        public override void SetWaitingIndicator(bool waiting, int challengeId)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public override void UpdateView(IEnumerable<ChallengeData> challenges, TrialChallengeData trialChallenge = null)
        {
            var data = new List<ChallengeData>(challenges);

            int offset = 0;
            // The trial page goes to index 0, and offset 1 makes the loop skip it, so challenge
            // cards start at page index 1.
            if (Controller.ShouldDisplayTrialChallenge && Controller.TrialChallengesCompleted == false)
            {
                data.Insert(0, trialChallenge);
                UpdateTrialChallengeView(trialChallenge);
                offset++;
            }
            
            // The arrows are hidden when there is at most one page, trial page included.
            var challengesHidden = data.Count <= 1;
            
            NextButton.Hidden = challengesHidden;
            PreviousButton.Hidden = challengesHidden;

            for (int i = offset; i < data.Count; i++)
            {
                var challenge = data[i];
                // An existing page at this index is reused as a ChallengeView. Reused cards keep
                // the callbacks they were given when created.
                if (i < PageView.PageCount)
                {
                    ((ChallengeView)PageView.GetPage(i)).UpdateView(challenge);
                }
                else
                {
                    var challengeView = UIRect.Create<ChallengeView>();
                    challengeView.UpdateView(challenge);
                    // New cards are wired to the controller only once, at creation.
                    challengeView.RegisterButtonClicked = Controller.RegisterToChallenge;
                    challengeView.OpenDetailButtonClicked = Controller.OpenChallengeDetail;
                    PageView.AddPage(challengeView);
                }
            }

            // Removes trailing pages until PageCount equals data.Count; for example, 5 pages with
            // 3 items removes index 4, then index 3.
            while (PageView.PageCount > data.Count)
            {
                PageView.RemovePage(PageView.PageCount - 1, true);
            }

            pageControl.PageCount = PageView.PageCount;
            freshlyUpdated = true; //freshlyUpdated must be set after pages are created
            NeedsLayoutChildren = true;
            // Raised only after the pages, the page count and the layout request are all updated.
            DataChanged?.Invoke();
        }

        public override void UpdateTrialChallengeView(TrialChallengeData trialChallenge)
        {
            // Nothing happens unless the trial should be displayed for this user, profile and
            // platform.
            if (Controller.ShouldDisplayTrialChallenge == false) return;
            TrialChallengeView view;
            // An empty pager with unfinished trial tasks gets a new trial page, which becomes page
            // 0, and the page control's active colour changes.
            if (PageView.PageCount == 0 && Controller.TrialChallengesCompleted == false)
            {
                view = CreateTrialChallengeView();
                pageControl.ActiveColor = Colors.Workouts.Jonquil;
            }
            else if (PageView.GetPage(0) is TrialChallengeView trialChallengeView)
            {
                view = trialChallengeView;
                if (Controller.TrialChallengesCompleted)
                {
                    PageView.RemovePage(0, true);
                    return;
                }
            }
            else
            {
                // Page 0 is a challenge card, so no trial page is added in front of it here.
                return;
            }

            SetTrialChallengeView(view, trialChallenge);
        }

        private TrialChallengeView CreateTrialChallengeView()
        {
            var view = UIRect.Create<TrialChallengeView, TrialChallengeViewController>();
            view.Controller.StartTrialTaskAction = StartTrialChallenge;
            view.Controller.OpenTrialTaskDetailAction = DetailTrialChallenge;
            PageView.AddPage(view);
            return view;
        }

        private void OnPageViewScroll(Vector2 vector)
        {
            // CurrentPage is -1 in some states; the indicator keeps its last page then.
            if (PageView.CurrentPage != -1)
            {
                pageControl.CurrentPage = PageView.CurrentPage;    
            }
            
        }
    }
}
