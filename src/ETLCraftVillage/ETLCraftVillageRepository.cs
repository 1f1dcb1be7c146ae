/*
 * Reads and upserts ETL craft-village rows through the Entity Framework context. ListAllAsync
 * filters by application and classification. Both SaveAsync overloads share one matching rule: an
 * item with an empty Id is matched by application, Name and Classify, and any other item is
 * matched by its Id. A match is updated in place, while an unmatched item is inserted. The batch
 * overload applies this rule per item and saves once at the end.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public class ETLCraftVillageRepository : IETLCraftVillageRepository
    {
        private readonly TraceabilityExtendDbConext _dbContext;
        public ETLCraftVillageRepository(TraceabilityExtendDbConext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId, string classify)
        {
            if (string.IsNullOrEmpty(classify))
            {
                // A null classify is compared as the empty string, so null and empty both select
                // rows stored with an empty Classify.
                classify =  "";
            }
            return await _dbContext.ETLCraftVillage.Where(v => v.ApplicationId == applicationId && v.Classify == classify).ToListAsync();
        }

        public async Task<ETLCraftVillageEntity> SaveAsync(Guid applicationId, ETLCraftVillageEntity etlcraftVillage)
        {
            // This placeholder is always replaced by one of the two lookups below, which yield
            // null when nothing matches.
            var existingEntity = new ETLCraftVillageEntity();
            // For a new record, an Id is assigned before the lookup. If a record with the same
            // Name and Classify already exists for this application, that record keeps its own Id
            // and the new one is not used.
            if (etlcraftVillage.Id == Guid.Empty)
            {
                etlcraftVillage.Id = Guid.NewGuid();
                existingEntity = await _dbContext.ETLCraftVillage.FirstOrDefaultAsync(m => m.ApplicationId == applicationId && m.Name == etlcraftVillage.Name && m.Classify == etlcraftVillage.Classify);
            }
            else
            {
                // An Id that is set but not found leads to an insert that keeps the caller's Id.
                existingEntity = await _dbContext.ETLCraftVillage.FirstOrDefaultAsync(m => m.Id == etlcraftVillage.Id);
            }
            if (existingEntity != null)
            {
                // All fields are copied onto the stored record, but CreatedByUserId only when it
                // has none. CreatedOnDate is not copied, so the stored value stays.
                existingEntity.ApplicationId = etlcraftVillage.ApplicationId;
                existingEntity.Classify = etlcraftVillage.Classify;
                existingEntity.Name = etlcraftVillage.Name;
                existingEntity.VillageCount = etlcraftVillage.VillageCount;
                existingEntity.LastModifiedOnDate = etlcraftVillage.LastModifiedOnDate;
                existingEntity.CreatedByUserId ??= etlcraftVillage.CreatedByUserId;
                existingEntity.LastModifiedByUserId = etlcraftVillage.LastModifiedByUserId;
                // The record was loaded by this context, so Update marks it modified and every
                // property is written on save.
                _dbContext.ETLCraftVillage.Update(existingEntity);
            }
            else
            {
                _dbContext.ETLCraftVillage.Add(etlcraftVillage);
            }
            await _dbContext.SaveChangesAsync();

            // The caller gets the stored record when one matched, otherwise the newly added input.
            return existingEntity ?? etlcraftVillage;
        }

        public async Task<IEnumerable<ETLCraftVillageEntity>> SaveAsync(Guid applicationId, IEnumerable<ETLCraftVillageEntity> etlcraftVillage)
        {
            var result = new List<ETLCraftVillageEntity>();
            foreach (var entity in etlcraftVillage)
            {
                var existingEntity = new ETLCraftVillageEntity();
                if (entity.Id == Guid.Empty)
                {
                    entity.Id = Guid.NewGuid();
                    // The lookup reads only the database, so items added earlier in this loop are
                    // not seen. Two items in one batch with an empty Id and the same Name and
                    // Classify are therefore both inserted.
                    existingEntity = await _dbContext.ETLCraftVillage.FirstOrDefaultAsync(m => m.ApplicationId == applicationId && m.Name == entity.Name && m.Classify == entity.Classify);
                }
                else
                {
                    existingEntity = await _dbContext.ETLCraftVillage.FirstOrDefaultAsync(m => m.Id == entity.Id);
                }
                if (existingEntity != null)
                {
                    existingEntity.ApplicationId = entity.ApplicationId;
                    existingEntity.Classify = entity.Classify;
                    existingEntity.Name = entity.Name;
                    existingEntity.VillageCount = entity.VillageCount;
                    existingEntity.LastModifiedOnDate = entity.LastModifiedOnDate;
                    existingEntity.CreatedByUserId ??= entity.CreatedByUserId;
                    existingEntity.LastModifiedByUserId = entity.LastModifiedByUserId;
                    _dbContext.ETLCraftVillage.Update(existingEntity);
                    result.Add(existingEntity);
                }
                else
                {
                    _dbContext.ETLCraftVillage.Add(entity);
                    result.Add(entity);
                }
            }
            // All inserts and updates of the batch go through this single save, and the returned
            // list keeps the input order.
            await _dbContext.SaveChangesAsync();

            return result;
        }
    }
}
