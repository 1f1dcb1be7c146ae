/*
 * Declares storage for farm field entities within one application: a batch save returning the
 * saved entities, and listing limited to a set of ids.
 */
using GALREVAN.ProductTraceability.ExtendEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public interface IEtlFarmFieldRepository
    {
        Task<IEnumerable<EtlFarmFieldEntity>> SaveAsync(Guid applicationId, IEnumerable<EtlFarmFieldEntity> etlFarmFieldEntities);
        Task<IEnumerable<EtlFarmFieldEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids);
    }
}
