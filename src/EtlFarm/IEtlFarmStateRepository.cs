/*
 * Declares storage for farm state entities within one application: a batch save returning the
 * saved entities, and listing limited to a set of ids.
 */
using GALREVAN.ProductTraceability.ExtendEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public interface IEtlFarmStateRepository
    {
        Task<IEnumerable<EtlFarmStateEntity>> SaveAsync(Guid applicationId, IEnumerable<EtlFarmStateEntity> etlFarmStateReportEntities);
        Task<IEnumerable<EtlFarmStateEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids);
    }
}
