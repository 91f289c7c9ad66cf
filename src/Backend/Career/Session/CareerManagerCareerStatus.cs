/*
 * Adapts a CareerManager to ICareerStatusProvider by forwarding each query to it unchanged,
 * including the out indexes and the optional achievement filter. A session therefore reads
 * whatever the manager reports at the moment of each call.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// The live career status of a CareerManager, open sessions included, as a session sees it.
    /// </summary>
    public class CareerManagerCareerStatus : ICareerStatusProvider
    {
        private readonly CareerManager careerManager;

        public CareerManagerCareerStatus(CareerManager careerManager)
        {
            // Null is refused here, so none of the forwarding methods needs its own null check.
            this.careerManager = careerManager ?? throw new ArgumentNullException(nameof(careerManager));
        }

        public CareerInfoData GetCareerInfo()
        {
            return careerManager.GetCareerInfo();
        }

        public CareerLevelData GetCurrentLevel(out int currentLevelIndex)
        {
            return careerManager.GetCurrentLevel(out currentLevelIndex);
        }

        public CareerLevelData GetNextLevel(out int nextLevelIndex)
        {
            return careerManager.GetNextLevel(out nextLevelIndex);
        }

        public List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null)
        {
            // A null filter is passed on as it is, and CareerManager decides what it means.
            return careerManager.GetCareerAchievements(filter);
        }

        public CareerMainLevelData GetCurrentMainLevel(out int currentMainLevelIndex)
        {
            return careerManager.GetCurrentMainLevel(out currentMainLevelIndex);
        }
    }
}
