/*
 * Reads career progress: the info, plus the current, next and current main level, each level call
 * also giving its index through an out parameter, and the achievements, optionally filtered by a
 * predicate that defaults to null.
 */
namespace Sydenor.Backend.Career.Session
{
    using System;
    using System.Collections.Generic;

    using Backend.Career.Achievements;
    using Backend.Career.CareerInfo;
    using Backend.Career.Levels;

    public interface ICareerStatusProvider
    {
        CareerInfoData GetCareerInfo();
        CareerLevelData GetCurrentLevel(out int currentLevelIndex);
        CareerLevelData GetNextLevel(out int nextLevelIndex);
        List<CareerAchievementData> GetCareerAchievements(Func<CareerAchievementData, bool> filter = null);
        CareerMainLevelData GetCurrentMainLevel(out int currentMainLevelIndex);
    }
}
