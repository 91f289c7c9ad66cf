using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Category
{
    /// <summary>
    /// Fetches the categories of one catalogue; subclasses give the endpoint and its parameters.
    /// The result is a JSON array of {"id": int, "name": string, "suitableforcycling": bool,
    /// "suitableforrunning": bool}.
    /// </summary>
    public abstract class ApiOperationGetCategories : ApiOperation<IReadOnlyList<CategoryData>>
    {
        protected override IReadOnlyList<CategoryData> ParseResultArray(IList<object> json)
        {
            return json.ParseList(ParseCategory);
        }

        private static CategoryData ParseCategory(IDictionary<string, object> json)
        {
            return new CategoryData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                SuitableForCycling = JsonConvertor.GetBool(json, "suitableforcycling"),
                SuitableForRunning = JsonConvertor.GetBool(json, "suitableforrunning")
            };
        }
    }
}
