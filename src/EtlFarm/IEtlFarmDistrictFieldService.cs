/*
 * Declares a save of farm district field entities for one application on behalf of the requesting
 * user, returning the entities it produced.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public interface IEtlFarmDistrictFieldService
    {
        Task<IEnumerable<EtlFarmDistrictFieldEntity>> SaveAsync(Guid applicationId, RequestUser actor);
    }
}
