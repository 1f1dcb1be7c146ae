/*
 * Declares the farm worker statistics service: listing by ids within an application, and a save
 * that takes only the application id, so it derives what it stores.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm
{
    public interface IETLStatisticFarmWorkerServices
    {
        Task<IEnumerable<ETLStatisticFarmWorkerEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids);        
        Task<IEnumerable<ETLStatisticFarmWorkerEntity>> SaveAsync(Guid applicationId);
    }
}
