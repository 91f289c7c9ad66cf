/*
 * Requests the jersey list from the /user/jersey endpoint and turns each JSON object in the
 * returned array into an ARJerseyData, which ARManager.GetJerseyList then caches and downloads
 * files for.
 */
using System.Collections.Generic;
using PeldaRia.AR;
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;

namespace Sydenor.Backend.AR
{
    public class ApiOperationGetJerseyList : ApiOperation<IReadOnlyList<ARJerseyData>>
    {
        protected override string Uri => "/user/jersey";

        public ApiOperationGetJerseyList() : base(null)
        {
        }

        protected override IReadOnlyList<ARJerseyData> ParseResultArray(IList<object> json)
        {
            return JsonConvertor.ParseList(json, ParseJerseyData);
        }

        /// <summary>
        /// Maps one JSON object by fixed keys; CareerLevel is read from careerlevel_order and is
        /// the only field given an explicit -1 argument.
        /// </summary>
        private ARJerseyData ParseJerseyData(IDictionary<string, object> json)
        {
            return new ARJerseyData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Name = JsonConvertor.GetString(json, "name"),
                CareerLevel = JsonConvertor.GetInt(json, "careerlevel_order", -1),
                GenderMask = JsonConvertor.GetInt(json, "gendermask"),
                Locked = JsonConvertor.GetBool(json, "locked"),
                TextureUrl = JsonConvertor.GetString(json, "texture_url"),
                ImageUrl = JsonConvertor.GetString(json, "image_url"),
            };
        }
    }
}
