/*
 * Generic MongoDB repository over one collection per entity type, plus the GeoJSON types its
 * nearby search uses. The constructor picks the collection name from the type or its table
 * attribute and keeps the collection handle that every method uses. The plain CRUD methods wrap
 * single driver calls and turn write results into booleans. FindNear builds an aggregation from
 * JSON strings: a $geoNear stage, a distance sort, paging and an optional projection. It then runs
 * a second pipeline with the same $geoNear stage to count all matches.
 */
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using QuasaRio.Aliyun;

namespace QuasaRio.Aliyun.Mongo
{
    //Geo 格式
    public class GEOCoordinates
    {
        public GEOCoordinates()
        {

        }
        /// <summary>
        /// GeoJSON order: longitude first, then latitude.
        /// </summary>
        public double[] coordinates { set; get; }

        public string type { set; get; } = "Point";
    }
    //GEO 基类
    public class BaseGeo
    {
        public BaseGeo()
        {

        }
        /// <summary>
        /// Maps Id to the document's _id field.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        /// <summary>
        /// $geoNear needs a geospatial index on the collection; since no key is given, a single
        /// such index is expected.
        /// </summary>
        public GEOCoordinates loc { get; set; }
        /// <summary>
        /// 距离
        /// </summary>
        public double distance { get; set; }
    }
    //geo查询实体
    public class GeoOption
    {
        public GeoOption()
        {

        }
        /// <summary>
        /// Read as [longitude, latitude]; fewer than two elements make FindNear throw
        /// IndexOutOfRangeException.
        /// </summary>
        public double[] Center { get; set; }
        /// <summary>
        /// With spherical GeoJSON points, $geoNear takes this in meters.
        /// </summary>
        public int MaxDistance { get; set; }
    }

    /// <summary>
    /// Mongodb  lonq lat  num
    /// </summary>
    public class MongoUtil<T> : BaseMongo, IMongoUtil<T>
    {
        public string collectionName;
        private IMongoCollection<T> mongoCollection;

        public MongoUtil(IOptions<AliyunOptions> options) : base(options)
        {

            // The default applies when the type carries neither table attribute.
            collectionName = typeof(T).FullName;
            // If both attribute kinds are present, whichever reflection returns last sets the
            // name.
            foreach (Attribute attr in Attribute.GetCustomAttributes(typeof(T)))  //反射类特性
            {
                if (attr is MongoTableAttribute tableAttribute)
                {
                    collectionName = tableAttribute.Name;  //取name 的值
                }
                else if (attr is DataAnnotations.MongoTableAttribute annotation)
                {
                    collectionName = annotation.Name;
                }
            }
            // The handle is fixed for the instance's lifetime, so every method works on this one
            // collection.
            mongoCollection = MongoDatabase.GetCollection<T>(collectionName);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public virtual void InsertOne(T t)
        {
            mongoCollection.InsertOne(t);
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        public virtual void InsertMany(IEnumerable<T> t)
        {
            mongoCollection.InsertMany(t);
        }
        /// <summary>
        /// 附近查询  查询条件 按坐标系 查询 距离
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="lng"></param>
        /// <param name="lat"></param>
        /// <param name="maxDistance"></param>
        /// <param name="jsonQuery"></param>
        /// <returns></returns>
        public virtual (List<TResult>, int) FindNear<TResult>(double lng, double lat, int maxDistance, string jsonQuery, int pageIndex, int pageSize) where TResult : BaseGeo
        {
            // The lng and lat arguments become Center[0] and Center[1], matching the GeoJSON order
            // read below.
            var findNearOption = new GeoOption() { Center = new[] { lng, lat }, MaxDistance = maxDistance };
            // A virtual call, so overrides of the GeoOption overload also run for this overload.
            return FindNear<TResult>(findNearOption, jsonQuery, "", pageIndex, pageSize);
        }

        /// <summary>
        /// 附近查询  查询条件 按坐标系 查询 距离
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="jsonQuery">查询条件的json</param>
        /// <param name="jsonProject"></param>查询返回的列
        /// <param name="PageIndex">页码</param>
        /// <param name="PageSize">位置</param>
        /// <returns></returns>
        public virtual (List<TResult>, int) FindNear<TResult>(GeoOption findNearOption, string jsonQuery, string jsonProject, int pageIndex, int pageSize) where TResult : BaseGeo
        {

            //设置中心点  
            string jsonNear = "{" + "'$geoNear'" + ":" + "{" + "'near'" + ":" +
                              "{" + "'type'" + ":" + "'Point'" + "," + "'coordinates'" + ":" + "[" + $"{findNearOption.Center[0]},{findNearOption.Center[1]}" + "]" + "}" + "," +
                              "'spherical'" + ":" + "'true'" + "," + "'distanceField'" + ":" + "'distance'" + "," + "'maxDistance'" + ":" + findNearOption.MaxDistance +
                              (" " + jsonQuery) +
                              "}" + "}";

            //设置附近距离排序
            string jsonSort = "{'$sort':{'distance':1}}";
            //设置分页
            string jsonPageSkip = "{'$skip':" + (pageIndex - 1) * pageSize + "}";
            // The page index is 1-based: pageIndex 3 with pageSize 10 gives $skip 20 and $limit
            // 10, and pageIndex 0 gives a negative skip that the server rejects. The jsonQuery
            // above is spliced in right after maxDistance, so it must begin with a comma, as in
            // ",'query':{Status:1}".
            string jsonPageLimit = "{'$limit':" + pageSize + "}";
            // 管道
            IList<IPipelineStageDefinition> pipelines = new List<IPipelineStageDefinition>();
            var stageN = new JsonPipelineStageDefinition<T, T>(jsonNear);
            var stageS = new JsonPipelineStageDefinition<T, T>(jsonSort);
            var stageSkip = new JsonPipelineStageDefinition<T, T>(jsonPageSkip);
            // Only this stage changes the element type from T to TResult, so the typed pipeline
            // ends in TResult.
            var stageL = new JsonPipelineStageDefinition<T, TResult>(jsonPageLimit);

            // $geoNear must be the first stage of an aggregation, so the order of these additions
            // matters.
            pipelines.Add(stageN);
            pipelines.Add(stageS);
            pipelines.Add(stageSkip);
            pipelines.Add(stageL);
            // The projection runs after $limit, so it touches only the returned page; when
            // jsonProject is null or empty, whole documents come back.
            if (!string.IsNullOrEmpty(jsonProject))
            {
                //设置显示条
                var stageP = new JsonPipelineStageDefinition<TResult, TResult>(jsonProject);
                pipelines.Add(stageP);
            }

            var pipeline = new PipelineStagePipelineDefinition<T, TResult>(pipelines);
            var cursor = mongoCollection.Aggregate(pipeline);
            List<TResult> resTemp = new List<TResult>();
            // Each MoveNext fetches one batch, and the loop collects every batch of the page.
            while (cursor.MoveNext())
            {
                resTemp.AddRange(cursor.Current);
            }

            string jsonCount = "{$group:{_id : null, total:{ $sum: 1 }}}";
            //统计总条数
            IList<IPipelineStageDefinition> countPipelines = new List<IPipelineStageDefinition>();
            // Reuses the same $geoNear stage, with its query, but without sort or paging, so the
            // total counts every match and not just this page.
            countPipelines.Add(stageN);
            var stageCount = new JsonPipelineStageDefinition<T, BsonDocument>(jsonCount);
            countPipelines.Add(stageCount);
            var countPipeline = new PipelineStagePipelineDefinition<T, BsonDocument>(countPipelines);
            var countCursor = mongoCollection.Aggregate(countPipeline);
            int total = 0;
            // When nothing matches, $group emits no document, the batch is empty and total stays
            // 0.
            if (countCursor.MoveNext())
            {
                total = ((int?)countCursor.Current.FirstOrDefault()?.GetValue("total")) ?? 0;
            }
            return (resTemp, total);
        }
        /// <summary>
        /// 修改
        /// </summary>
        public virtual bool Update(Expression<Func<T, bool>> filter, UpdateDefinition<T> updateDefinition)
        {
            // Returns true only when a document actually changed; one that matched but already
            // held the new values counts as a failure.
            if (mongoCollection.UpdateOne(filter, updateDefinition).ModifiedCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除
        /// </summary>
        public virtual bool Delete(string id)
        {
            // new ObjectId throws FormatException unless id is a 24-digit hex string.
            var filterDefinition = Builders<T>.Filter.Eq("_id", new ObjectId(id));
            if (mongoCollection.DeleteOne(filterDefinition).DeletedCount <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 删除
        /// </summary>
        public virtual bool Delete(Expression<Func<T, bool>> filter)
        {
            var filterDefinition = Builders<T>.Filter.Where(filter);
            // DeleteMany removes every match; the result is true when at least one was deleted.
            if (mongoCollection.DeleteMany(filterDefinition).DeletedCount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 多条件查询
        /// </summary>
        public virtual List<T> Find(Expression<Func<T, bool>> filter, Expression<Func<T, object>> sort, bool isReverse = false, int pageIndex = 1, int pageSize = 100)
        {
            var filterDefinition = Builders<T>.Filter.Where(filter);
            // These calls only set options on one find command, so the server sorts before it
            // skips and limits even though the sort is chained last. With the defaults, page 2
            // returns sorted matches 101 to 200.
            var list = mongoCollection.Find(filterDefinition).Skip((pageIndex - 1) * pageSize).Limit(pageSize);
            if (isReverse)
                return list.SortByDescending(sort).ToList();
            else
                return list.SortBy(sort).ToList();
        }
        /// <summary>
        /// 单条件查询
        /// </summary>
        public virtual IFindFluent<T, T> Find(Expression<Func<T, bool>> expression)
        {
            var filterDefinition = Builders<T>.Filter.Where(expression);
            // No query runs until the caller enumerates the result, so callers can still chain
            // sorting and paging.
            return mongoCollection.Find(filterDefinition);
        }

        /// <summary>
        /// 计算数量
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public virtual long Count(Expression<Func<T, bool>> expression)
        {
            // Runs a server-side count of the documents that match the expression.
            return mongoCollection.CountDocuments(expression);
        }

        /// <summary>
        /// 替换
        /// </summary>
        public virtual bool Replace(Expression<Func<T, bool>> filter, T t, ReplaceOptions replace = null)
        {
            var result = mongoCollection.ReplaceOne(filter, t, replace);
            // Unlike Update, a matched document counts as success even if its content was
            // identical; an upsert counts through UpsertedId, and an unacknowledged write returns
            // false.
            return result.IsAcknowledged && (result.MatchedCount > 0 || result.UpsertedId != null);
        }

        /// <summary>
        /// 多条件查询
        /// </summary>
        /// <param name="builderFilter">多条件查询实体类</param>
        /// <returns></returns>
        public virtual IFindFluent<T, T> Find(FilterDefinition<T> builderFilter)
        {
            return mongoCollection.Find(builderFilter);
        }
    }
}
