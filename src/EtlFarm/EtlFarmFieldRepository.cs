/*
 * Writes farm counts per activity field into the extended traceability database and reads them
 * back by application and Id. SaveAsync computes each incoming row's Id, then either adds the row
 * or copies its values onto the stored row with that Id, and commits everything in one
 * SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    /// <summary>
    /// Stores farm-per-activity-field rows with Ids fixed per application, UTC day and field.
    /// </summary>
    public class EtlFarmFieldRepository : IEtlFarmFieldRepository
    {
        private readonly TraceabilityExtendDbConext _dbContext;

        public EtlFarmFieldRepository(TraceabilityExtendDbConext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Only rows belonging to the given application are returned, even when an Id in the list
        /// belongs to another application.
        /// </summary>
        public async Task<IEnumerable<EtlFarmFieldEntity>> ListAllAsync(
            Guid applicationId,
            IEnumerable<Guid> ids
        )
        {
            return await _dbContext.EtlFarmFieldEntities.Where(x =>
                    x.ApplicationId == applicationId &&
                    ids.Contains(x.Id)).ToListAsync();
        }

        public async Task<IEnumerable<EtlFarmFieldEntity>> SaveAsync(Guid applicationId,
            IEnumerable<EtlFarmFieldEntity> etlFarmFieldEntities)
        {
            List<EtlFarmFieldEntity> result = new List<EtlFarmFieldEntity>();
            foreach (EtlFarmFieldEntity item in etlFarmFieldEntities)
            {
                EtlFarmFieldEntity? existItem = null;

                // Because the current UTC date is part of the seed, a run on a later UTC day gives
                // a different Id and so a new row, which keeps one row per field per day.
                Guid generatedId = GuidUtils.GenerateGuidFromString($"{applicationId}-{DateTime.UtcNow.ToString("yyyy-MM-dd")}-{item.FieldId}");

                item.Id = generatedId;
                existItem = await _dbContext.EtlFarmFieldEntities.FirstOrDefaultAsync(x => x.Id == generatedId);

                // A row stored under this Id (earlier the same UTC day) is updated; otherwise the item
                // is added.
                if (existItem is null)
                {
                    _dbContext.EtlFarmFieldEntities.Add(item);
                    result.Add(item);
                }

                else
                {
                    // Only the total, name, field Id and last-modified fields are copied, so the
                    // stored row keeps its creation data.
                    existItem.Total = item.Total;
                    existItem.Name = item.Name;
                    existItem.FieldId = item.FieldId;
                    existItem.LastModifiedOnDate = item.LastModifiedOnDate;
                    existItem.LastModifiedByUserId = item.LastModifiedByUserId;

                    result.Add(existItem);
                }
            }
            // Nothing is written until this single call, so all adds and updates in the returned
            // list commit together.
            await _dbContext.SaveChangesAsync();

            return result;
        }
    }
}
