/*
 * Writes active and inactive farm counts with their percentages into the extended traceability
 * database and reads them back by application and Id. Each incoming row's Id uses ToUniqueName of
 * its name. A stored row with that Id receives the new values; otherwise the row is added. One
 * SaveChangesAsync call commits everything.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    /// <summary>
    /// Stores active or inactive farm rows with Ids fixed per application, UTC day and state
    /// name.
    /// </summary>
    public class EtlFarmStateRepository : IEtlFarmStateRepository
    {
        private readonly TraceabilityExtendDbConext _dbContext;

        public EtlFarmStateRepository(TraceabilityExtendDbConext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<EtlFarmStateEntity>> SaveAsync(
            Guid applicationId,
            IEnumerable<EtlFarmStateEntity> etlFarmStateReportEntities
        )
        {
            List<EtlFarmStateEntity> result = new List<EtlFarmStateEntity>();
            foreach (EtlFarmStateEntity item in etlFarmStateReportEntities)
            {
                EtlFarmStateEntity? existEntity = null;

                // Since the name is part of the Id, each state keeps a separate row per day, and a
                // run on a later UTC day starts new rows.
                Guid generatedId = GuidUtils.GenerateGuidFromString($"{applicationId}-{DateTime.UtcNow.ToString("yyyy-MM-dd")}-{item.Name.ToUniqueName()}");

                item.Id = generatedId;
                existEntity = await _dbContext.EtlFarmStateReportEntities.FirstOrDefaultAsync(x => x.Id == generatedId);

                // A row stored under this Id (earlier the same UTC day) is updated; otherwise the item
                // is added.
                if (existEntity is null)
                {
                    _dbContext.EtlFarmStateReportEntities.Add(item);
                    result.Add(item);
                }

                else
                {
                    // The stored row's creation fields are left as they were; only the total,
                    // name, percentage and last-modified data change.
                    existEntity.Total = item.Total;
                    existEntity.Name = item.Name;
                    existEntity.Percentage = item.Percentage;
                    existEntity.LastModifiedOnDate = item.LastModifiedOnDate;
                    existEntity.LastModifiedByUserId = item.LastModifiedByUserId;

                    result.Add(existEntity);

                }
            }
            await _dbContext.SaveChangesAsync();

            return result;
        }

        public async Task<IEnumerable<EtlFarmStateEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            // Ids that belong to another application are not returned.
            return await _dbContext.EtlFarmStateReportEntities
                .Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id))
                .ToListAsync();
        }
    }
}
