/*
 * Loads career data from the CareerManager and pushes it into the CareerDetailScreenBase on the
 * same object. Start fills the level card and distribution, then lifetime coins, then the
 * timeline. A later histogram refresh message repeats only the level and distribution step. Each
 * step returns early, leaving the view unchanged, when the manager has no level, level index or
 * career info.
 */
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenController : ScreenController,
        IHandle<CareerHistogramRefreshedMessage>
    {
        private CareerDetailScreenBase screen;
        
        private CareerManager careerManager;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<CareerDetailScreenBase>();
            careerManager = IoC.Get<CareerManager>();
        }

        protected override void Start()
        {
            base.Start();
            
            UpdateCareerData();
            UpdateLifetimeCoins();
            UpdateCareerTimeline();
        }

        public void RedirectToCareerInfo()
        {
            UIUtils.OpenUrl("https://help.example/career");
        }

        private void UpdateCareerData()
        {
            var currentMainLevel = careerManager.GetCurrentMainLevel();
            // With no current main level or no level index, neither the level card nor the
            // distribution graph is updated.
            if (currentMainLevel == null) return;
            
            var levelNumber = GetCurrentCareerLevel();

            if (levelNumber == -1) return;
            
            var levelHistory = careerManager.GetLevelHistory(currentMainLevel.Id);

            var percentile = careerManager.GetCurrentLevelPercentile();
            
            var careerLevelsDistribution = careerManager.GetCareerLevelsDistribution();

            // Caps the level at the number of distribution buckets. Example: level 12 with 10
            // buckets gives 10; a null distribution gives -1.
            var croppedLevelNum = System.Math.Min(levelNumber, careerLevelsDistribution?.Length ?? -1);
            // levelHistory may be null, in which case no completion date is passed.
            screen.SetCareerData(currentMainLevel, levelNumber, croppedLevelNum, levelHistory?.ReachedAt, percentile);
            UpdateLevelDistributionData(careerLevelsDistribution);
        }

        private void UpdateLevelDistributionData(float[] distribution)
        {
            screen.SetDistributionGraphData(distribution);
        }

        private void UpdateLifetimeCoins()
        {
            var careerInfo = careerManager.GetCareerInfo();
            if (careerInfo == null) return;
            
            screen.SetLifetimeCoins(careerInfo.SydenorPointsOverall);
        }

        private void UpdateCareerTimeline()
        {
            screen.SetCareerTimelineData(careerManager);
        }

        private int GetCurrentCareerLevel()
        {
            careerManager.GetCurrentLevel(out var currentIndex);
            // Converts the zero-based index to a 1-based level, keeping -1 for no level. Example:
            // index 4 gives level 5.
            return currentIndex != -1 ? currentIndex + 1 : -1;
        }
        
        /// <summary>
        /// Runs the same three refreshes as Start.
        /// </summary>
        public void UpdateCareerTest()
        {
            UpdateCareerData();
            UpdateLifetimeCoins();
            UpdateCareerTimeline();
        }

        void IHandle<CareerHistogramRefreshedMessage>.Handle(CareerHistogramRefreshedMessage message)
        {
            if (IsDestroyed) return;
            
            // Only the level and distribution data are refreshed here, not coins or timeline.
            if (message != null)
            {
                UpdateCareerData();
            }
        }
    }
}
