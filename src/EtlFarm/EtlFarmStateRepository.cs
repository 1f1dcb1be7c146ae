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
                EtlFarmStateEntity? exitEntity = null;

                // Same application, UTC day and name give the same Id, so one row per state per
                // day.
                Guid GeneratedId = GuidUtils.GenerateGuidFromString($"{applicationId}-{DateTime.UtcNow.ToString("yyyy-MM-dd")}-{item.Name.ToUniqueName()}");

                item.Id = GeneratedId;
                exitEntity = await _dbContext.EtlFarmStateReportEntities.FirstOrDefaultAsync(x => x.Id == GeneratedId);

                // A row stored under this Id (earlier the same UTC day) is updated; otherwise the item
                // is added.
                if (exitEntity is null)
                {
                    _dbContext.EtlFarmStateReportEntities.Add(item);
                    result.Add(item);
                }

                else
                {
                    exitEntity.Total = item.Total;
                    exitEntity.Name = item.Name;
                    exitEntity.Percentage = item.Percentage;
                    exitEntity.LastModifiedOnDate = item.LastModifiedOnDate;
                    exitEntity.LastModifiedByUserId = item.LastModifiedByUserId;

                    result.Add(exitEntity);

                }
            }
            await _dbContext.SaveChangesAsync();

            return result;
        }

        public async Task<IEnumerable<EtlFarmStateEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            return await _dbContext.EtlFarmStateReportEntities
                .Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id))
                .ToListAsync();
        }
    }
}
