/*
 * Declares storage for farm worker statistics within one application: listing limited to a set of
 * ids, and saving a single entity, which returns the saved form.
 */
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm
{
    public interface IETLStatisticFarmWorkerRepository
    {
        Task<IEnumerable<ETLStatisticFarmWorkerEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids);        
        Task<ETLStatisticFarmWorkerEntity> SaveAsync(Guid applicationId, ETLStatisticFarmWorkerEntity etlStatisticFarmWorkerEntity);
    }
}
