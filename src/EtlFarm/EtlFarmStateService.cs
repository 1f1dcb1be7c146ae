/*
 * Counts the application's farms by IsActive and turns each group into a total and a whole-number
 * percentage. It hands two rows, one per state name, to the state repository for saving. Reads
 * pass straight to the same repository.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Business;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendEntities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public class EtlFarmStateService : IEtlFarmStateService
    {
        private readonly IEtlFarmStateRepository _etlFarmStateRepository;
        private readonly MussuranaPostgresDbContext _dbContext;

        public EtlFarmStateService(
            IEtlFarmStateRepository etlFarmStateRepository,
            MussuranaPostgresDbContext dbContext
        )
        {
            _etlFarmStateRepository = etlFarmStateRepository;
            _dbContext = dbContext;
        }

        public async Task<IEnumerable<EtlFarmStateEntity>> SaveAsync(Guid applicationId, RequestUser actor)
        {
            // The total is read in a separate query first because it is the divisor for every
            // group's percentage.
            int totalFarms = await _dbContext
                .Farms.Where(x => x.ApplicationId == applicationId).CountAsync();
            // IsActive true maps to the first name and false to the second; for example, 7 active
            // and 2 inactive farms out of 9 give 7 * 100.0 / 9 = 77.78, rounded to 78, and 22.22,
            // rounded to 22.
            List<EtlFarmStateEntity> queryResult = await _dbContext
                .Farms.Where(x => x.ApplicationId == applicationId)
                .GroupBy(f => f.IsActive)
                .Select(g => new EtlFarmStateEntity
                {
                    Name = g.Key ? "Đang hoạt động" : "Không hoạt động",
                    Total = g.Count(),
                    Percentage = Math.Round((g.Count() * 100.0 / totalFarms), 0)
                })
                .ToListAsync();
            // Both states are seeded up front so both rows are always saved, and a state with no
            // farms keeps an unset Total and Percentage. When the application has no farms, the
            // query returns no groups and nothing is copied.
            List<EtlFarmStateEntity> etlFarmStates = new List<EtlFarmStateEntity>();
            etlFarmStates.Add(
                new EtlFarmStateEntity()
                {
                    Name = "Không hoạt động",
                    ApplicationId = applicationId,
                    CreatedOnDate = DateTime.UtcNow,
                    CreatedByUserId = actor.UserId,
                    LastModifiedOnDate = DateTime.UtcNow,
                    LastModifiedByUserId = actor.UserId,
                }
            );
            etlFarmStates.Add(
                new EtlFarmStateEntity()
                {
                    Name = "Đang hoạt động",
                    ApplicationId = applicationId,
                    CreatedOnDate = DateTime.UtcNow,
                    CreatedByUserId = actor.UserId,
                    LastModifiedOnDate = DateTime.UtcNow,
                    LastModifiedByUserId = actor.UserId,
                }
            );
            foreach (EtlFarmStateEntity element in queryResult)
            {
                // Query rows are matched by name, so the names produced in the grouping query must
                // equal the seeded names exactly.
                EtlFarmStateEntity? add = etlFarmStates.FirstOrDefault(x =>
                    x.Name == element.Name
                );
                if (add != null)
                {
                    add.Total = element.Total;
                    add.Percentage = element.Percentage;
                }
            }
            return await _etlFarmStateRepository.SaveAsync(applicationId, etlFarmStates);
        }

        public Task<IEnumerable<EtlFarmStateEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            return _etlFarmStateRepository.ListAllAsync(applicationId, ids);
        }
    }
}
