/*
 * Stores one farm-worker statistic row per application, UTC day and name, and reads stored rows
 * back by application and id. SaveAsync derives the id from those three parts, so saving the same
 * name again on the same day overwrites its count instead of adding a row.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm
{
    public class ETLStatisticFarmWorkerRepository : IETLStatisticFarmWorkerRepository
    {
		private readonly TraceabilityExtendDbConext _dbContext;

		public ETLStatisticFarmWorkerRepository(TraceabilityExtendDbConext dbContext)
		{
			_dbContext = dbContext;
		}

		public async Task<IEnumerable<ETLStatisticFarmWorkerEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
		{
			// Both conditions must hold, so ids belonging to another application are not returned.
			return await _dbContext.ETLStatisticFarmWorker
				.Where(x => x.ApplicationId == applicationId &&
				ids.Contains(x.Id))
				.ToListAsync();
		}

		/// <summary>
		/// Stores the row under the application: a row already stored under the same id is updated,
		/// otherwise the row is added.
		/// </summary>
		public async Task<ETLStatisticFarmWorkerEntity> SaveAsync(Guid applicationId, ETLStatisticFarmWorkerEntity etlStatisticFarmWorkerEntity)
		{
			// Saves at 23:59 and 00:01 UTC with the same name fall on different dates and so
			// produce two rows, while two saves on one day share an id.
			var id = GuidUtils.GenerateGuidFromString($"{applicationId}-{DateTime.UtcNow.ToString("yyyy-MM-dd")}-{etlStatisticFarmWorkerEntity.Name.ToUniqueName()}");
			etlStatisticFarmWorkerEntity.Id = id;
			etlStatisticFarmWorkerEntity.ApplicationId = applicationId;
			var existEntity = await _dbContext.ETLStatisticFarmWorker.FirstOrDefaultAsync(x => x.Id == id);
			if (existEntity is null)
			{
				_dbContext.ETLStatisticFarmWorker.Add(etlStatisticFarmWorkerEntity);
			}
			else
			{
				// Only the count is copied onto the tracked row; the returned object is the
				// caller's, which the context does not track in this branch.
				existEntity.SystemWorkerDataCount = etlStatisticFarmWorkerEntity.SystemWorkerDataCount;
			}
			await _dbContext.SaveChangesAsync();
			return etlStatisticFarmWorkerEntity;
		}
	}
}
