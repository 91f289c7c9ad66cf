/*
 * Fetches one workout's detail from /workout/detail by id. It asks for version 2 and only the
 * cadence, speed, power and distance time series, and ActivityDataFactory turns the JSON reply
 * into ActivityApiData.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Activity
{
    public class ApiOperationGetActivity : ApiOperation<ActivityApiData>
    {
        private readonly int id;

        public ApiOperationGetActivity(int id)
        {
            this.id = id;
        }

        protected override string Uri => "/workout/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["v"] = "2";
            p["workoutid"] = id.ToString();

            // hlavni casove serii v aktivite 
            var supportedD2Keys = new List<SydenorAttribute>
            {
                SydenorAttribute.Cadence,
                SydenorAttribute.Speed,
                SydenorAttribute.Power,
                SydenorAttribute.Distance,
            }.Select(a => (int) a);
            // The cast to int means the request carries the enum's numeric values, so renumbering
            // SydenorAttribute changes which series the server returns.
            p["timeseriesids"] = JsonConvertor.FormatArray(supportedD2Keys);
        }

        protected override ActivityApiData ParseResultObject(IDictionary<string, object> json)
        {
            return ActivityDataFactory.ParseVirtualPartnerActivity(json);
        }
    }
}
