/*
 * Counts farms by their non-regular laborer metadata value in four bands, reading Postgres with
 * Dapper, then saves one statistic row per band through the repository for the given application.
 * Bands the query does not return are saved with a zero count, so every run writes all four rows,
 * and their saved entities come back in band order. Each save commits on its own, so a failure
 * partway leaves the earlier bands stored.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm
{
    public class ETLStatisticFarmWorkerServices : IETLStatisticFarmWorkerServices
    {
		private readonly MussuranaPostgresDbContext _dbContext;
		private readonly IETLStatisticFarmWorkerRepository _etlStatisticFarmWorkerRepository;

		public ETLStatisticFarmWorkerServices(MussuranaPostgresDbContext dbContext,
			IETLStatisticFarmWorkerRepository etlStatisticFarmWorkerRepository)
		{
			_dbContext = dbContext;
			_etlStatisticFarmWorkerRepository = etlStatisticFarmWorkerRepository;
		}

		public async Task<IEnumerable<ETLStatisticFarmWorkerEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
		{
			return await _etlStatisticFarmWorkerRepository.ListAllAsync(applicationId, ids);
		}

		public async Task<IEnumerable<ETLStatisticFarmWorkerEntity>> SaveAsync(Guid applicationId)
		{
			var listETLData = new List<ETLStatisticFarmWorkerEntity>();

			// The inner query expands each farm's MetadataJson array, keeps elements named
			// NumOfLaborerNotRegular, counts them per distinct value text and labels each group
			// with a band; the outer query sums per band. Values "5", "5" and "12" give 2 in the
			// under-10 band and 1 in the 10-to-30 band. A value of exactly 30 takes the first
			// matching CASE branch, and a value that cannot be cast to bigint makes the query
			// throw.
			var sql = @"
SELECT ""Name"", Sum(""SystemWorkerDataCount"") AS ""SystemWorkerDataCount""
FROM (
	SELECT 
	    CASE 
	        WHEN (metadata->>'FieldValues')::bigint < 10 THEN 'Dưới 10'
	        WHEN (metadata->>'FieldValues')::bigint >= 10 AND (metadata->>'FieldValues')::bigint <=30 THEN 'Từ 10 đến 30'
	        WHEN (metadata->>'FieldValues')::bigint >= 30 AND (metadata->>'FieldValues')::bigint <=50 THEN 'Từ 30 đến 50'
			ELSE 'Trên 50'
    	END AS ""Name"",  
		COUNT(1) AS ""SystemWorkerDataCount""
	FROM ""Farms"", jsonb_array_elements((""MetadataJson"")::jsonb) as metadata
	WHERE metadata->>'FieldName' = 'NumOfLaborerNotRegular'
	GROUP BY metadata->>'FieldValues'
)
GROUP BY ""Name""";
			// Dapper maps the Name and SystemWorkerDataCount columns onto the entity by name,
			// using the EF context's own connection.
			var etlStatisticFarmData = await _dbContext.Database.GetDbConnection()
				.QueryAsync<ETLStatisticFarmWorkerEntity>(sql);

			// These labels must match the SQL CASE labels exactly, or the lookup below finds
			// nothing and the band is saved as zero.
			var etlData = new List<ETLStatisticFarmWorkerEntity>
			{
				new ETLStatisticFarmWorkerEntity
				{
					Name = "Dưới 10",
					SystemWorkerDataCount = 0
				},
				new ETLStatisticFarmWorkerEntity
				{
					Name = "Từ 10 đến 30",
					SystemWorkerDataCount = 0
				},
				new ETLStatisticFarmWorkerEntity
				{
					Name = "Từ 30 đến 50",
					SystemWorkerDataCount = 0
				},
				new ETLStatisticFarmWorkerEntity
				{
					Name = "Trên 50",
					SystemWorkerDataCount = 0
				}
			};
			foreach (var item in etlData)
			{
				var itemResult = etlStatisticFarmData.FirstOrDefault(x => x.Name == item.Name);
				if (itemResult != null)
				{
					// The queried row is saved as it is, so its count replaces any count already
					// stored for this band today.
					var etlDataResult = await _etlStatisticFarmWorkerRepository.SaveAsync(applicationId, itemResult);
					if (etlDataResult != null)
						listETLData.Add(etlDataResult);
					continue;
				}

				// No farms fell in this band, so a zero count is saved, which also clears a count
				// stored earlier the same UTC day.
				var result = await _etlStatisticFarmWorkerRepository.SaveAsync(applicationId, item);
				if (result != null)
					listETLData.Add(result);
			}
			return listETLData;
		}
	}
}
