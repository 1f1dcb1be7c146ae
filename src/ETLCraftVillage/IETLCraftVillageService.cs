/*
 * Declares craft-village ETL operations for one application: two listing overloads, the longer
 * adding a type and the requesting user to the classify filter, a save keyed by type, and a lookup
 * through a query model.
 */
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public interface IETLCraftVillageService
    {
        Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId, string classify);
        Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId, string classify, string type, RequestUser actor);
        /// <summary>
        /// Receives no entities, so whatever it stores is derived from the application and type.
        /// </summary>
        Task<IEnumerable<ETLCraftVillageEntity>> SaveAsync(Guid applicationId, string type, RequestUser actor);
        Task<IEnumerable<ETLCraftVillageEntity>> GetAllAsync(Guid applicationId, ETLCraftVillageQueryModel query, RequestUser actor);
    }
}
