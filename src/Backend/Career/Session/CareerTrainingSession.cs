using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Session
{
    /// <summary>
    /// Career progress of one training: the points it earns by pedalling and by completing
    /// achievements, and its increments of the achievement goals. The rider feeds it while it is
    /// Running; the CareerManager adds it to the career until the session is saved or deleted.
    /// CareerLevelChanged is raised when its points lift the career to a higher level,
    /// AchievementCompleted when its increments complete an achievement.
    /// </summary>
    public class CareerTrainingSession
    {
        private readonly ICareerStatusProvider statusProvider;
        private readonly List<CareerAchievementData> completedAchievements = new List<CareerAchievementData>();
        private readonly Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> goalsIncrements =
            new Dictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData>();

        /// <summary>
        /// Whole points at the last level check; levels are looked up again only when it changes.
        /// </summary>
        private int checkedPoints;

        public CareerTrainingSession(ICareerStatusProvider statusProvider)
        {
            this.statusProvider = statusProvider ?? throw new ArgumentNullException(nameof(statusProvider));
        }

        public event EventHandler<CareerLevelChange> CareerLevelChanged;

        public event EventHandler<CareerAchievementData> AchievementCompleted;

        public CareerTrainingSessionState State { get; private set; } = CareerTrainingSessionState.Initialized;

        public DateTime StartTimeUtc { get; private set; }

        /// <summary>
        /// Points earned by riding, as the rider last reported them.
        /// </summary>
        public double PedallingPoints { get; private set; }

        /// <summary>
        /// Rewards of the achievements completed in this session.
        /// </summary>
        public double AchievementsPoints => completedAchievements.Sum(a => a.SydenorPointsReward);

        public double SydenorPoints => PedallingPoints + AchievementsPoints;

        /// <summary>
        /// FTP estimated from this ride; 0 until the rider reports one.
        /// </summary>
        public double EstimatedFtp { get; private set; }

        /// <summary>
        /// Zero-based index of the career level reached, session included; -1 while unknown.
        /// </summary>
        public int CurrentLevelIndex { get; private set; } = -1;

        /// <summary>
        /// Achievements completed in this session, with their unlock time and goal progress.
        /// </summary>
        public IReadOnlyList<CareerAchievementData> CompletedAchievements => completedAchievements;

        /// <summary>
        /// What this session adds to each in-app goal.
        /// </summary>
        public IReadOnlyDictionary<CareerInAppUpdateableAchievementsGoals, CareerAchievementGoalData> GoalsIncrements => goalsIncrements;

        public void Start()
        {
            if (State != CareerTrainingSessionState.Initialized)
            {
                return;
            }

            State = CareerTrainingSessionState.Running;
            StartTimeUtc = DateTime.UtcNow;
            statusProvider.GetCurrentLevel(out int levelIndex);
            CurrentLevelIndex = levelIndex;
            checkedPoints = CareerHelper.RoundSydenorPoints(SydenorPoints);
        }

        /// <summary>
        /// Ends the session; what it earned stays until the manager saves or deletes it.
        /// </summary>
        public void Terminate()
        {
            State = CareerTrainingSessionState.Terminated;
        }

        /// <summary>
        /// Takes the ride's pedalling points so far and its FTP estimate (NaN keeps the last one).
        /// Ignored unless the session is running.
        /// </summary>
        public void UpdatePoints(double pedallingPoints, double estimatedFtp)
        {
            if (State != CareerTrainingSessionState.Running)
            {
                return;
            }

            if (!double.IsNaN(pedallingPoints))
            {
                PedallingPoints = pedallingPoints;
            }

            if (!double.IsNaN(estimatedFtp))
            {
                EstimatedFtp = estimatedFtp;
            }

            CheckLevel();
        }

        /// <summary>
        /// Applies a sample of the ride to the goals that the attribute feeds (see
        /// CareerHelper.AchievemenstGoalsRulesMap), then completes the achievements whose goals are
        /// now all reached. Ignored unless the session is running.
        /// </summary>
        public void UpdateAchievements(CareerAchievementSampleAttribute attribute, Dictionary<string, double> values)
        {
            if (State != CareerTrainingSessionState.Running || values == null)
            {
                return;
            }

            if (!CareerHelper.AchievemenstGoalsRulesMap.TryGetValue(attribute, out var rules))
            {
                return;
            }

            foreach (var rule in rules)
            {
                if (!goalsIncrements.TryGetValue(rule.Goal, out var increment))
                {
                    increment = new CareerAchievementGoalData { Id = rule.Goal.ConvertToString() };
                    goalsIncrements[rule.Goal] = increment;
                }

                rule.Calculate(increment, values);
            }

            CompleteReachedAchievements();
        }

        private void CompleteReachedAchievements()
        {
            // The manager's list already adds the increments of every open session to the progress.
            var candidates = statusProvider.GetCareerAchievements(a => !a.IsCompleted() && IsUpdateableInApp(a));
            if (candidates == null)
            {
                return;
            }

            var completedAny = false;
            foreach (var achievement in candidates)
            {
                if (!AreGoalsReached(achievement) || completedAchievements.Any(a => a.Id == achievement.Id))
                {
                    continue;
                }

                achievement.UnlockedAt = DateTime.UtcNow;
                if (!achievement.IsStarted())
                {
                    achievement.StartedAt = StartTimeUtc;
                }

                completedAchievements.Add(achievement);
                completedAny = true;
                AchievementCompleted?.Invoke(this, achievement);
            }

            if (completedAny)
            {
                CheckLevel();
            }
        }

        private void CheckLevel()
        {
            var points = CareerHelper.RoundSydenorPoints(SydenorPoints);
            if (points == checkedPoints)
            {
                return;
            }

            checkedPoints = points;
            var level = statusProvider.GetCurrentLevel(out int levelIndex);
            if (level == null || levelIndex == -1)
            {
                return;
            }

            // Levels that were not known at the start give the first level found as the base.
            if (CurrentLevelIndex == -1 || levelIndex <= CurrentLevelIndex)
            {
                CurrentLevelIndex = Math.Max(CurrentLevelIndex, levelIndex);
                return;
            }

            CurrentLevelIndex = levelIndex;
            CareerLevelChanged?.Invoke(this, new CareerLevelChange
            {
                NewLevel = level,
                NewLevelIndex = levelIndex,
                CurrentMainLevel = statusProvider.GetCurrentMainLevel(out _)
            });
        }

        /// <summary>
        /// Only achievements made of in-app goals (distance, elevation, moving time, energy) can be
        /// completed during a ride; outdoor ones come from outdoor activities.
        /// </summary>
        private static bool IsUpdateableInApp(CareerAchievementData achievement)
        {
            return !achievement.IsOutdoor
                   && achievement.GoalsDefinitions != null
                   && achievement.GoalsDefinitions.Count > 0
                   && achievement.GoalsDefinitions.All(g => g.Id.ToAchievementGoalName() != CareerInAppUpdateableAchievementsGoals.Unknown);
        }

        private static bool AreGoalsReached(CareerAchievementData achievement)
        {
            return achievement.GoalsDefinitions.All(definition =>
                (achievement.GoalsProgress?.FirstOrDefault(p => p.Id == definition.Id)?.Value ?? 0) >= definition.Value);
        }
    }
}
