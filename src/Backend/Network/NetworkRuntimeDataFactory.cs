/*
 * Builds the multiplayer messages that describe the local rider of a route training: a RiderInfo
 * profile, and RiderRuntimeData snapshots of current values and status. Colours are scaled to
 * bytes, and numeric fields are narrowed to the message's smaller types.
 * CreateOnlineRaceRuntimeData starts from the CreateNormalRuntimeData snapshot and then overwrites
 * its status and time from the race state or a finish result.
 */
using MPCommon.Messages;
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Event;
using UnityEngine;

namespace Sydenor.Backend.Network
{
    public static class NetworkRuntimeDataFactory
    {
        private static MPColor GetMPColor(Color color)
        {
            // Each channel is scaled from 0..1 to 0..255 and truncated, so r = 0.5 becomes 127 and
            // r = 1 becomes 255.
            return new MPColor((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255));
        }

        public static RiderInfo CreateRiderInfo(RouteTraining training)
        {
            // When there is no career session, CareerLevelIndex falls back to 0xFF.
            var riderInfo = new RiderInfo
            {
                Username = training.MainRider.Username,
                Id = training.MainRider.UserId,
                IsRace = training.Race,
                Gender = training.MainRider.Gender == User.UserGender.Male ? RiderGender.Male : RiderGender.Female,
                Color = GetMPColor(training.MainRider.UserColor),
                ColorSkin = GetMPColor(training.MainRider.SkinColor),
                JerseyId = (ushort)training.MainRider.JerseyId,
                Weight = (float)training.MainRider.Weight,
                AvatarUrl = training.MainRider.AvatarUrl,
                Ftp = (float)training.MainRider.Ftp,
                CountryCode = training.MainRider.CountryCode,
                Team = training.MainRider.Team,
                BikeId = (ushort)training.MainRider.BikeType,
                CareerLevelIndex = (byte)(training.CareerSession?.CurrentLevelIndex ?? 0XFF)
            };

            // For any other training the name fields keep their default values.
            if (training is RaceTraining raceTraining && raceTraining.OnlineRace.IsExternal())
            {
                // add to rider info also firstname and lastname for external races
                riderInfo.Firstname = training.MainRider.Firstname;
                riderInfo.Lastname = training.MainRider.Lastname;
            }

            return riderInfo;
        }

        public static RiderRuntimeData CreateNormalRuntimeData(RouteTraining training)
        {
            var riderData = new RiderRuntimeData();

            RouteRider riderManager = training.MainRider;
            riderData.Id = riderManager.UserId;
            double cadence = riderManager.GetCurrentValue(SydenorAttribute.Cadence);
            // A NaN cadence stays NaN in the message, but a NaN power is sent as 0.
            riderData.Cadence = double.IsNaN(cadence) ? Single.NaN : (float)cadence;
            double power = riderManager.GetCurrentValue(SydenorAttribute.Power);
            riderData.Power = Double.IsNaN(power) ? 0 : (Single)power;
            // Time is always 0 here; only CreateOnlineRaceRuntimeData fills it in.
            riderData.Time = 0;
            riderData.Distance = (float)riderManager.RouteDistance;
            riderData.Speed = (float)riderManager.Speed;
            // The checks run in order, so a training flagged both prepared and paused reports
            // Prepared, and Running is reported only when no flag is set.
            if (training.IsPrepared)
            {
                riderData.Status = RiderStatus.Prepared;
            }
            else if (training.IsPaused)
            {
                riderData.Status = RiderStatus.Paused;
            }
            else if (training.IsFinished)
            {
                riderData.Status = RiderStatus.Finished;
            }
            else
            {
                riderData.Status = RiderStatus.Running;
            }

            return riderData;
        }

        public static RiderRuntimeData CreateOnlineRaceRuntimeData(RaceTraining training, SplitResult finishResult)
        {
            // The base status is replaced in every branch below, so a paused race with no finish
            // result is reported as Running.
            var riderData = CreateNormalRuntimeData(training);

            // A finish result takes precedence over the prepared flag.
            if (finishResult != null)
            {
                riderData.Status = RiderStatus.Finished;
                riderData.Time = finishResult.Time;
            }
            else if (training.IsPrepared)
            {
                riderData.Status = RiderStatus.Prepared;
                riderData.Time = 0;
            }
            else
            {
                riderData.Status = RiderStatus.Running;
                // EventTime is scaled by 1000 and truncated, so 12.3456 becomes 12345.
                riderData.Time = (uint)(training.EventTime * 1000);
            }

            return riderData;
        }
    }
}
