/*
 * Exposes a real rider's accumulated stats, laps and per-attribute sample buffers, plus a separate
 * power buffer. GetSamplesBuffer reads one attribute's buffer and AddAttributeBuffer registers
 * another. Lap records a lap from moving time and total time, Finish closes the ride at a training
 * time, and ResetMovingAverageStats takes an integer filter.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRealRider
    {
        bool UsedSimulators { get; }
        string Firstname { get; }
        string Lastname { get; }

        double Distance { get; }
        double ActivityDistance { get; }
        double PedallingPoints { get; }

        double NormalizedPower { get; }
        double TrainingStressScore { get; }
        double IntensityFactor { get; }
        double CareerIntensityFactor { get; }
        double Work { get; }
        double EstimatedFtp { get; }
        double CareerFtp { get; }

        List<Lap> Laps { get; }

        Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers { get; }
        ActivityPowerBuffer PowerBuffer { get; }

        ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute);

        CareerTrainingSession CareerSession { get; }

        Lap Lap(double movingTime, double totalTime);

        void Finish(double trainingTime);

        void ResetMovingAverageStats(Func<int, bool> filter);

        void AddAttributeBuffer(SydenorAttribute attribute);
    }
}
