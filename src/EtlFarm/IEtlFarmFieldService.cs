/*
 * Declares the farm field service: a save that takes only the application and user, so it gathers
 * what to store, and listing by ids.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public interface IEtlFarmFieldService
    {
        Task<IEnumerable<EtlFarmFieldEntity>> SaveAsync(Guid applicationId, RequestUser actor);
        Task<IEnumerable<EtlFarmFieldEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids);
    }
}
