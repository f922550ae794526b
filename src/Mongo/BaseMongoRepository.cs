/*
 * Extends MongoUtil so that nearby searches are limited to the current user's region. The region
 * code comes from the JSON in the signed-in user's "Expand" claim, read through the HTTP context
 * on every access. Both FindNear overloads end in the GeoOption overload, which rewrites the
 * caller's query into an $and that also matches RegionCode, then hands it to MongoUtil.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuasaRio.Aliyun.Mongo
{
    public class BaseMongoRepository<T> : MongoUtil<T>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        private string UserExpand
        {
            get
            {
                // Null when there is no current HTTP context or the user has no claim of type
                // Expand.
                return _httpContextAccessor.HttpContext?.User.Claims.FirstOrDefault(p => p.Type == "Expand")?.Value;
            }
        }

        private string RegionCode
        {
            get
            {
                string regionCode = "";
                // UserExpand is read twice here, and each read walks the claims again.
                if (!string.IsNullOrEmpty(UserExpand))
                {
                    // A missing RegionCode property gives null; claim text that is not JSON makes
                    // JToken.Parse throw.
                    regionCode = JToken.Parse(UserExpand).Value<string>("RegionCode");
                }
                return regionCode;
            }
        }

        /// <summary>
        /// The accessor is kept rather than the user, so the region comes from whichever request is
        /// current when a search runs.
        /// </summary>
        public BaseMongoRepository(IOptions<AliyunOptions> options, IHttpContextAccessor httpContextAccessor) : base(options)
        {
            _httpContextAccessor = httpContextAccessor;
        }
        /// <summary>
        /// 附近查询
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="lng"></param>
        /// <param name="lat"></param>
        /// <param name="maxDistance"></param>
        /// <param name="jsonQuery"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override (List<TResult>, int) FindNear<TResult>(double lng, double lat, int maxDistance, string jsonQuery, int pageIndex, int pageSize)
        {
            // The base method goes on to the GeoOption overload below, which adds the region.
            return base.FindNear<TResult>(lng, lat, maxDistance, jsonQuery, pageIndex, pageSize);
        }
        /// <summary>
        /// 附近查询
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="findNearOption"></param>
        /// <param name="jsonQuery"></param>
        /// <param name="jsonProject"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override (List<TResult>, int) FindNear<TResult>(GeoOption findNearOption, string jsonQuery, string jsonProject, int pageIndex, int pageSize)
        {
            // The regex strips a leading ",'query':" so the caller's filter becomes the second
            // $and member. Example: region R1 and jsonQuery ",'query':{Status:1}" give
            // ",'query':{$and:[{RegionCode:/R1/},{Status:1}]}". A null jsonQuery gives
            // ",'query':{$and:[{RegionCode:/R1/}]}". The code sits inside /.../, so it is an
            // unanchored pattern match, and R1 also matches R10.
            string region = ",'query':{$and:[{RegionCode:/" + RegionCode + "/}" + Regex.Replace(jsonQuery ?? "", @"^\s*,\s*['""]?query['""]?\s*:", ",") + "]}";
            return base.FindNear<TResult>(findNearOption, region, jsonProject, pageIndex, pageSize);
        }
    }
}
