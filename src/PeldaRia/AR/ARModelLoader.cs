/*
 * Maps a male/female flag to Resources paths for the parts of an AR avatar, and loads the rider
 * and runner base prefabs from fixed paths. The path getters only pick a string and load nothing.
 * Callers pass the string to GetResourceModel, which turns it into a prefab. Each getter returns
 * the first path for true and the second for false.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace PeldaRia.AR
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class ARModelLoader
    {
        /// <summary>
        /// Paths are relative to a Resources folder and carry no file extension, which is the form
        /// Resources.Load expects.
        /// </summary>
        private const string DefaultHelmet = "Models/Helmets/Helmet";
        private const string DefaultBoots = "Models/Boots/Boots";
        private const string DefaultBootsRunning = "Models/Boots/boots_running_default";
        private const string DefaultGlasses = "Models/Glasses/Glasses";
        private const string DefaultBody = "Models/Body/Male/Body";
        private const string DefaultJersey = "Models/Jersey/Jersey";
        private const string DefaultBibs = "Models/Bibs/Bibs";
        private const string DefaultWatch = "Models/Watch/watch";
        private const string DefaultGloves = "Models/Gloves/Glove";
        private const string DefaultSocks = "Models/Socks/Socks";
        private const string DefaultHair = "Models/Hair/Hair";
        private const string DefaultWheels = "Models/Wheels/Sydenor_Wheel_def";
        private const string DefaultHead = "Models/Heads/Male/Head";

        /// <summary>
        /// Female variants are separate assets. A getter with no female constant returns the same
        /// path for both flags.
        /// </summary>
        private const string DefaultBootsRunningFemale = "Models/Boots/boots_running_female";

        private const string DefaultBike = "Models/Bikes/Giant_TCR_NoW";

        private const string DefaultTTBike = "Models/Bikes/bike_sydenor_male_TT";
        private const string DefaultTTHelmet = "Models/Helmets/Male_Helmet_Aerohead/Male_Aerohead";
        private const string DefaultTTHelmetFemale = "Models/Helmets/Female_Helmet_Aerohead/female_aerohead_NoTexture";

        private const string DefaultHelmetFemale = "Models/Helmets/Default/default_helmet_female";
        private const string DefaultBootsFemale = "Models/Boots/default_boots_female";
        private const string DefaultGlassesFemale = "Models/Glasses/Glasses_Female";
        private const string DefaultBikeFemale = "Models/Bikes/GIANT_Liv_Langma";
        private const string DefaultTTBikeFemale = "Models/Bikes/bike_sydenor_female_TT";
        private const string DefaultBodyFemale = "Models/Body/Female/Body";
        private const string DefaultHeadFemale = "Models/Heads/Female/head_Female";
        private const string DefaultSocksFemale = "Models/Socks/Socks_Female";
        private const string DefaultHairFemale = "Models/Hair/Hair_Female";
        private const string DefaultJerseyFemale = "Models/Jersey/Jersey_Female";
        private const string DefaultBibsFemale = "Models/Bibs/Bibs_Female";
        private const string DefaultWatchFemale = "Models/Watch/watch_Female";
        private const string DefaultGlovesFemale = "Models/Gloves/Glove_Female";

        /// <summary>
        /// Base skeleton prefabs, loaded directly by the Get...Prefab methods rather than handed
        /// out as paths.
        /// </summary>
        private const string BikerMale = "Models/Biker/MaleSkeleton";
        private const string BikerTrainingMale = "Models/Biker/MaleSkeletonTraining";
        private const string BikerFemale = "Models/Biker/SydenorNewModelFemale_v2";
        private const string BikerTrainingFemale = "Models/Biker/SydenorNewTrainingModelFemale_v2";
        private const string RunnerMale = "Models/Runner/SydenorNewModelMale_v3";
        private const string RunnerTrainingMale = "Models/Runner/SydenorNewTrainingModelMale_v3";
        private const string RunnerFemale = "Models/Runner/SydenorNewModelFemale_v2";
        private const string RunnerTrainingFemale = "Models/Runner/SydenorNewTrainingModelFemale_v2";

        /// <summary>
        /// Loaded by GetBikerBasicShadowPrefab, which has no male/female split.
        /// </summary>
        private const string BikerTrainingBasicShadow = "Models/Biker/BasicRiderShadow";

        private const string DefaultRunnerJerseyFemale = "Models/Jersey/Runner/FemaleRunner";
        private const string DefaultRunnerBodyFemale = "Models/Body/Female runner/Body";
        private const string DefaultRunnerHairFemale = "Models/Hair/Runner_Hair_Female";
        private const string DefaultRunnerJerseyMale = "Models/Jersey/Runner/Male";
        private const string DefaultRunnerBodyMale = "Models/Body/Male runner/Body";
        /// <summary>
        /// Null here makes GetDefaultHairRunning(true) return null. GetResourceModel then returns
        /// null without calling Resources.Load.
        /// </summary>
        private const string DefaultRunnerHairMale = null;

        /// <summary>
        /// Returns null for a null path without touching Resources. Otherwise it returns whatever
        /// Resources.Load gives, which is null when no GameObject asset exists at that path.
        /// </summary>
        public static GameObject GetResourceModel(string sourcePath)
        {
            if (sourcePath == null)
                return null;

            return Resources.Load<GameObject>(sourcePath);
        }

        /// <summary>
        /// Each prefab getter loads the asset on every call, with no caching here. Resources.Load
        /// returns the asset itself, so callers must instantiate it to get a scene object.
        /// </summary>
        public static GameObject GetBikerMalePrefab()
        {
            return Resources.Load<GameObject>(BikerMale);
        }

        public static GameObject GetBikerMaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingMale);
        }

        public static GameObject GetBikerBasicShadowPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingBasicShadow);
        }

        public static GameObject GetBikerFemalePrefab()
        {
            return Resources.Load<GameObject>(BikerFemale);
        }

        public static GameObject GetBikerFemaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(BikerTrainingFemale);
        }

        public static GameObject GetRunnerMalePrefab()
        {
            return Resources.Load<GameObject>(RunnerMale);
        }

        public static GameObject GetRunnerMaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(RunnerTrainingMale);
        }

        public static GameObject GetRunnerFemalePrefab()
        {
            return Resources.Load<GameObject>(RunnerFemale);
        }

        public static GameObject GetRunnerFemaleTrainingPrefab()
        {
            return Resources.Load<GameObject>(RunnerTrainingFemale);
        }

        /// <summary>
        /// Every path getter takes true for the male asset and false for the female one.
        /// </summary>
        public static string GetDefaultBike(bool male)
        {
            return male ? DefaultBike : DefaultBikeFemale;
        }

        /// <summary>
        /// Both branches return the same wheel path, so the flag has no effect on the result.
        /// </summary>
        public static string GetDefaultWheels(bool male)
        {
            return male ? DefaultWheels : DefaultWheels;
        }

        /// <summary>
        /// Time-trial bike and helmet paths are separate from the default ones; callers choose
        /// which getter to use.
        /// </summary>
        public static string GetTimeTrialBike(bool male)
        {
            return male ? DefaultTTBike : DefaultTTBikeFemale;
        }

        public static string GetDefaultHelmet(bool male)
        {
            return male ? DefaultHelmet : DefaultHelmetFemale;
        }

        public static string GetTimeTrialHelmet(bool male)
        {
            return male ? DefaultTTHelmet : DefaultTTHelmetFemale;
        }

        public static string GetGlasses(bool male)
        {
            return male ? DefaultGlasses : DefaultGlassesFemale;
        }

        public static string GetBootsCycling(bool male)
        {
            return male ? DefaultBoots : DefaultBootsFemale;
        }

        /// <summary>
        /// Cycling and running boots come from different getters, and each has its own male and
        /// female asset.
        /// </summary>
        public static string GetBootsRunning(bool male)
        {
            return male ? DefaultBootsRunning : DefaultBootsRunningFemale;
        }

        public static string GetDefaultBody(bool male)
        {
            return male ? DefaultBody : DefaultBodyFemale;
        }

        public static string GetDefaultHead(bool male)
        {
            return male ? DefaultHead : DefaultHeadFemale;
        }

        public static string GetDefaultBibs(bool male)
        {
            return male ? DefaultBibs : DefaultBibsFemale;
        }

        public static string GetDefaultSocks(bool male)
        {
            return male ? DefaultSocks : DefaultSocksFemale;
        }

        public static string GetDefaultGloves(bool male)
        {
            return male ? DefaultGloves : DefaultGlovesFemale;
        }

        public static string GetDefaultHair(bool male)
        {
            return male ? DefaultHair : DefaultHairFemale;
        }

        public static string GetDefaultWatch(bool male)
        {
            return male ? DefaultWatch : DefaultWatchFemale;
        }

        public static string GetDefaultJersey(bool male)
        {
            return male ? DefaultJersey : DefaultJerseyFemale;
        }

        /// <summary>
        /// Running jersey, body and hair come from the runner-specific constants, not the cycling
        /// defaults above.
        /// </summary>
        public static string GetDefaultJerseyRunning(bool male)
        {
            return male ? DefaultRunnerJerseyMale : DefaultRunnerJerseyFemale;
        }

        public static string GetDefaultBodyRunning(bool male)
        {
            return male ? DefaultRunnerBodyMale : DefaultRunnerBodyFemale;
        }

        /// <summary>
        /// Male running hair resolves to the null constant; the female branch resolves to a real
        /// path.
        /// </summary>
        public static string GetDefaultHairRunning(bool male)
        {
            return male ? DefaultRunnerHairMale : DefaultRunnerHairFemale;
        }
    }
}
