/*
 * Declares a save that, given one application and the requesting user, returns the craft-village
 * district entities it produced.
 */
using GALREVAN.Framework.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public interface ICraftVillageDistrictService
    {
        Task<IEnumerable<CraftVillageDistrictEntity>> SaveAsync(Guid applicationId, RequestUser actor);
    }
}
