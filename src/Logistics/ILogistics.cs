/*
 * Logistics lookups: a paged list of express companies and the tracking record for one waybill.
 */
using QuasaRio.Aliyun.Logistics.Models;

namespace QuasaRio.Aliyun.Logistics
{
    public interface ILogistics
    {
        //根据物流公司名称列表
        Task<List<ExpressListItem>> QueryExpressList(string expName, int maxSize, int page);

        //查询物流轨迹
        Task<LogisticsTrackingResult> QueryLogisticsTracking(string company, string nu, string phone, string callback_url);

    }
}
