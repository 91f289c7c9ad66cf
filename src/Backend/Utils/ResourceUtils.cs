using System;
using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Static helpers that read JSON text assets from a Unity Resources folder and return
    /// default(TResult) when the asset is missing.
    /// </summary>
    public static class ResourceUtils
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Loads a .json file from the Resources directory, parses it into an object and passes the
        /// object to the parseFunction(), which then makes some alterations and returns the output of the
        /// call to the method. If the .json file cannot be loaded, a warning is logged and the default
        /// value is returned.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="parseFunction"></param>
        /// <typeparam name="TParam">Type of JSON object to be parsed from the loaded file</typeparam>
        /// <typeparam name="TResult">Type of object returned from parseFunction and method result type</typeparam>
        public static TResult FromJsonResource<TParam, TResult>(string resourceName,
            Func<TParam, TResult> parseFunction)
        {
            // The resourceName is a path relative to a Resources folder, given without the file
            // extension, as Resources.Load expects.
            var sourceJson = Resources.Load<TextAsset>(resourceName);
            if (sourceJson == null)
            {
                log.Warn("Resource \"" + resourceName + "\" not found");
                // For a reference TResult this is null, so callers must handle a null result
                // rather than an exception.
                return default(TResult);
            }

            var jsonString = sourceJson.text;
            // fastJSON parses into untyped objects, so TParam must match what the parser produces
            // for the root, or the cast below throws InvalidCastException.
            var dynamicObj = JSON.Parse(jsonString);

            // parseFunction runs only after a successful load and is never called when the
            // resource is missing.
            return parseFunction((TParam) dynamicObj);
        }


        /// <summary>
        /// Use this if loading .json file from Resources directory is sufficient without question
        /// </summary>
        /// <param name="resourceName"></param>
        /// <typeparam name="TResult">Type of parsed and returned object</typeparam>
        public static TResult FromJsonResource<TResult>(string resourceName)
        {
            // Same lookup rules as the overload above: the path is relative to Resources and has
            // no extension.
            var sourceJson = Resources.Load<TextAsset>(resourceName);
            if (sourceJson == null)
            {
                log.Warn("Resource \"" + resourceName + "\" not found");
                return default(TResult);
            }

            var jsonString = sourceJson.text;

            //deserialization using fastJSON library
            var dynamicObj = JSON.ToObject<TResult>(jsonString);
            return dynamicObj;
        }
    }
}
