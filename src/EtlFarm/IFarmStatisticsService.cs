/*
 * Declares one read of farm statistics for a single application, with the year passed as a string.
 */
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using System;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public interface IFarmStatisticsService
    {
        Task<FarmStatisticsResponse> GetFarmAsync(Guid applicationId, string year);
    }
}
