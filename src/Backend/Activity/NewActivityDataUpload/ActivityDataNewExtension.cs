/*
 * Supplies JSON settings for activity data and turns string-keyed value lists into value buffers
 * keyed by SydenorAttribute.
 */
using fastJSON;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.TrainingData;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Activity.NewActivityDataUpload
{
    public static class ActivityDataNewExtension
    {
        public static JSONParameters GetJsonParameters()
        {
            // Changing a copy leaves the shared JSON.Parameters defaults untouched for other
            // callers.
            JSONParameters parameters = JSON.Parameters.MakeCopy();
            parameters.DateTimeMilliseconds = false;
            return parameters;
        }

        public static Dictionary<SydenorAttribute, ActivityValuesBuffer> GetTimeSeriesDictionary(this Dictionary<string, List<double>> thiz)
        {
            // Each key must be an integer string, else int.Parse throws; e.g. "3" maps to
            // (SydenorAttribute)3, and "3" together with "03" would collide and make ToDictionary
            // throw.
            return thiz.ToDictionary(pair => (SydenorAttribute)int.Parse(pair.Key), pair =>
            {
                var valuesBuffer = new ActivityValuesBuffer(0, null, false);
                pair.Value.ForEach(val =>
                {
                    valuesBuffer.Add(val);
                });

                return valuesBuffer;
            });
        }
    }
}
