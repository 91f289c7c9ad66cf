/*
 * Uploads one activity to /workout/import as a POST and returns the server's process id, which is
 * later used to poll the import. The activity becomes a TrainingRecord, whose XML is
 * gzip-compressed and base64-encoded into the file parameter. The statistic block, when present,
 * goes as JSON in statisticdata. The local UTC offset is sent in whole hours.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.Api;
using Sydenor.Backend.Activity.OldModel;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity
{
    public class ApiOperationImportActivity : ApiOperation<string>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly ActivityData activity;
        private readonly bool lorvavoActivity;

        public ApiOperationImportActivity(ActivityData activity, TimeSpan timeout, bool lorvavoActivity = false) : base(timeout)
        {
            this.activity = activity;
            this.lorvavoActivity = lorvavoActivity;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string Uri => "/workout/import";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["ftype"] = "native";
            p["compressed"] = "1";
            // The cast truncates toward zero, so a +5:30 zone sends 5 and a -3:30 zone sends -3.
            // The offset is taken for the current moment, not for the activity's start time.
            var offsetHours = (int) TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
            p["hoursoffset"] = offsetHours.ToString();
            string fileParameter = CreateFileParameter();
            p["file"] = fileParameter;

            var activityStatistic = CreateActivityStatisticsParameter();
            if (!string.IsNullOrEmpty(activityStatistic))
            {
                p["statisticdata"] = activityStatistic;
            }
        }

        protected override string ParseResult(object json)
        {
            var strJson = json as string;
            // A result that is not a string, or is an empty string, throws; ActivityManager's
            // catch then puts the activity back in the queue.
            if (string.IsNullOrEmpty(json as string))
            {
                throw new InvalidOperationException("no process id returned");
            }

            return strJson;
        }

        private string CreateFileParameter()
        {
            var record = TrainingRecord.FromActivity(activity);
            try
            {
                return EncoderUtils.ToBase64GzipString(record.ToXmlStream);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to serialize activity to XML: " + e.Message);
                // The exception is rethrown after logging, so no request goes out without a file.
                throw;
            }
        }

        private string CreateActivityStatisticsParameter()
        {
            if (activity.Statistic == null)
            {
                log.Error("Activity without Statistic");
                // Missing statistics are only logged, and the parameter is left out, but the
                // upload still proceeds.
                return null;
            }

            return JSON.ToJSON(activity.Statistic);
        }
    }
}
