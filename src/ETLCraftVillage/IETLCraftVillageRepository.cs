/*
 * Declares storage for ETL craft-village entities, scoped by application id: listing filtered by a
 * classify string, and saving either one entity or a batch, each returning the saved form.
 */
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public interface IETLCraftVillageRepository
    {
        Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId, string classify);
        Task<ETLCraftVillageEntity> SaveAsync(Guid applicationId, ETLCraftVillageEntity etlcraftVillage);
        Task<IEnumerable<ETLCraftVillageEntity>> SaveAsync(Guid applicationId, IEnumerable<ETLCraftVillageEntity> etlcraftVillage);
    }
}
