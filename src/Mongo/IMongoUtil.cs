using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using QuasaRio.Aliyun;

namespace QuasaRio.Aliyun.Mongo
{
    public interface IMongoUtil<T>
    {
        #region 函数

        /// <summary>
        /// 添加
        /// </summary>
        void InsertOne(T t);

        /// <summary>
        /// 批量添加
        /// </summary>
        void InsertMany(IEnumerable<T> t);

        /// <summary>
        /// 删除
        /// </summary>
        bool Delete(string id);

        /// <summary>
        /// 删除
        /// </summary>
        bool Delete(Expression<Func<T, bool>> filter);

        /// <summary>
        /// 计算数量
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        long Count(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 修改
        /// </summary>
        bool Update(Expression<Func<T, bool>> filter, UpdateDefinition<T> updateDefinition);

        /// <summary>
        /// 替换
        /// </summary>
        bool Replace(Expression<Func<T, bool>> filter, T t, ReplaceOptions replace = null);

        /// <summary>
        /// 多条件查询
        /// </summary>
        List<T> Find(Expression<Func<T, bool>> expression, Expression<Func<T, object>> sort, bool isReverse = false, int pageIndex = 1, int pageSize = 100);

		/// <summary>
		/// 单条件查询
		/// </summary>
		IFindFluent<T, T> Find(Expression<Func<T, bool>> expression);

        /// <summary>
        /// 多条件查询
        /// </summary>
        /// <param name="builderFilter">多条件查询实体类</param>
        /// <returns></returns>
        IFindFluent<T, T> Find(FilterDefinition<T> builderFilter);


        /// <summary>
        /// 在GEO索引上进行高级条件查询，用于查询附近的地址。
        /// 条件说明。
        /// 指定查询中心点
        /// 查询距离中心的最大距离
        /// {'$geoNear': {'near': {'type':'Point', 'coordinates':[117.8006,31.90748]},'spherical':'true','distanceField':'distance','maxDistance':20000,num:{'$gt':0}}}
        /// 距离由最小到最大排序
        /// {'$sort':{'distance':1}}
        /// 每次返回10条记录
        /// { '$limit': 10 }
        /// </summary>
        (List<TResult>, int) FindNear<TResult>(GeoOption findNearOption, string jsonQuery, string jsonProject, int PageIndex, int PageSize) where TResult : BaseGeo;


        (List<TResult>, int) FindNear<TResult>(double lng, double lat, int maxDistance, string queryStr, int PageIndex, int PageSize) where TResult : BaseGeo;
        #endregion
    }
}
