/*
 * Counts, for each ward, the application's farms tagged with each activity-field category, and
 * returns these rows without storing them. It lists the categories and builds one SQL query with a
 * counting column per category. It seeds one row per ward from the ward repository, runs the query
 * through Dapper on the Entity Framework connection, and copies each ward's counts into the
 * matching seeded row.
 */
using System.Data;
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseCategory.Business;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Business.ProvinceV2;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendBusiness.Helper;
using GALREVAN.ProductTraceability.ExtendEntities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public class EtlFarmDistrictFieldService : IEtlFarmDistrictFieldService
    {
        private readonly MussuranaPostgresDbContext _dbContext;
        private readonly IBaseCategoryService _baseCategoryService;
        private readonly IWardV2Repository _wardV2Repository;

        public EtlFarmDistrictFieldService(
            MussuranaPostgresDbContext dbContext,
            IBaseCategoryService baseCategoryService,
            IWardV2Repository wardV2Repository
        )
        {
            _dbContext = dbContext;
            _baseCategoryService = baseCategoryService;
            _wardV2Repository = wardV2Repository;
        }

        public async Task<IEnumerable<EtlFarmDistrictFieldEntity>> SaveAsync(
            Guid applicationId,
            RequestUser actor
        )
        {
            // [Columns] is replaced once the per-category columns are built; the outer query gives
            // one row per ward id and name found on the application's farms.
            string sql =
                @"
SELECT [Columns]
FROM public.""Farms"" AS a
WHERE ""ApplicationId"" = @ApplicationId
GROUP BY ""WardId"",""WardName""
";
            IEnumerable<BaseCategoryEntity> fields = await _baseCategoryService.ListAllAsync(
                applicationId,
                "category-activity-field"
            );
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            string sqlColumns =
                @"
""WardId"",
""WardName""
";
            // Each category j adds a correlated subquery that counts metadata elements whose
            // FieldName is ActivityField and whose FieldValues equal the category Id, on farms in
            // the outer row's ward. For example, with j = 0 and Code rice, the column is named
            // rice and is compared against @ActivityField0.
            for (int j = 0; j < fields.Count(); j++)
            {
                // Doubling any double quote keeps the Code valid inside the quoted column name,
                // which is later read back under the same Code.
                string? columnAlias = fields.ElementAt(j).Code?.Replace("\"", "\"\"");
                sqlColumns +=
                    $@"
,(
    SELECT COUNT(1)
    FROM public.""Farms"",jsonb_array_elements((""MetadataJson"")::jsonb) AS metadata
    WHERE
        metadata->>'FieldName' = 'ActivityField' AND
        metadata->>'FieldValues' = @ActivityField{j} AND
        ""ApplicationId"" = @ApplicationId AND
        a.""WardId"" = ""WardId""
) AS ""{columnAlias}""
";
                parameters.TryAdd($"@ActivityField{j}", fields.ElementAt(j).Id.ToString());
            }

            // Rows are seeded from these wards rather than from the query, so a ward with no farms
            // is still returned, holding the values DefaultDictionary gives it.
            IEnumerable<WardV2> wards = await _wardV2Repository.FindByProvideCodeAsync("20");

            // Ids depend only on the application and ward id, so a repeated run gives each ward
            // the same Id.
            List<EtlFarmDistrictFieldEntity> entities = wards
                .Select(x => new EtlFarmDistrictFieldEntity()
                {
                    WardName = x.Name,
                    WardId = x.Id.ToString(),
                    ApplicationId = applicationId,
                    CreatedOnDate = DateTime.UtcNow,
                    CreatedByUserId = actor.UserId,
                    LastModifiedOnDate = DateTime.UtcNow,
                    LastModifiedByUserId = actor.UserId,
                    ActivityFields =
                        ProductTraceabilityHelper.DefaultDictionary(fields),
                    Id = GuidUtils.GenerateGuidFromString($"{applicationId}{x.Id}"),
                })
                .ToList();

            IDbConnection connection =
                _dbContext.Database.GetDbConnection();
            parameters.TryAdd("ApplicationId", applicationId);
            sql = sql.Replace("[Columns]", sqlColumns);
            IEnumerable<dynamic> queryResult = await connection.QueryAsync(sql, parameters);
            
            foreach (dynamic item in queryResult)
            {
                // Dapper's untyped rows can be read as dictionaries keyed by column name, which is
                // how each category's count is fetched by its Code.
                IDictionary<string, object>? dict = item as IDictionary<string, object>;
                string? wardId = dict?["WardId"]?.ToString();

                // Query rows are matched to wards by Id, so wards sharing a name stay apart; a ward
                // absent from the seeded list is dropped.
                EtlFarmDistrictFieldEntity? add = entities.FirstOrDefault(x =>
                    x.WardId == wardId
                );

                if (add != null)
                {
                    foreach (BaseCategoryEntity field in fields)
                    {
                        // A null column value becomes 0; any other value is stored as returned.
                        add.ActivityFields[field.Code] = dict?[field.Code] ?? 0;
                    }
                }
            }

            return entities;
        }
    }
}
