/*
 * Counts the application's farms per activity-field category and stores one row per category
 * through the field repository. A raw SQL query over farm metadata gives counts per category id
 * and stored name text. The categories from the base category service then decide which rows are
 * kept, and each kept row gets its total summed across those query rows. The result goes to the
 * repository, which sets the Ids and saves.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Framework.Business;
using GALREVAN.Musurana.DB;
using GALREVAN.ProductTraceability.ExtendEntities;

namespace GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm
{
    public class EtlFarmFieldService : IEtlFarmFieldService
    {
        private readonly MussuranaPostgresDbContext _dbContext;
        private readonly IEtlFarmFieldRepository _etlFarmFieldRepository;
        private readonly IBaseCategoryService _baseCategoryService;

        public EtlFarmFieldService(
            MussuranaPostgresDbContext dbContext,
            IEtlFarmFieldRepository etlFarmFieldRepository,
            IBaseCategoryService baseCategoryService
        )
        {
            _dbContext = dbContext;
            _etlFarmFieldRepository = etlFarmFieldRepository;
            _baseCategoryService = baseCategoryService;
        }

        public Task<IEnumerable<EtlFarmFieldEntity>> ListAllAsync(Guid applicationId, IEnumerable<Guid> ids)
        {
            return _etlFarmFieldRepository.ListAllAsync(applicationId, ids);
        }

        public async Task<IEnumerable<EtlFarmFieldEntity>> SaveAsync(
            Guid applicationId,
            RequestUser actor
        )
        {
            // Each farm's metadata array is expanded into elements, and each element with
            // FieldName ActivityField and a non-empty value counts once; the ::uuid cast makes
            // PostgreSQL throw if such a value is not a valid UUID.
            string sql =
                @"
SELECT 
    (metadata->>'FieldValues')::uuid AS ""FieldId"", 
    metadata->>'FieldValueTexts' AS ""Name"",
    COUNT(1) AS ""Total""
FROM 
    ""Farms"", 
    jsonb_array_elements((""MetadataJson"")::jsonb) AS metadata
WHERE 
    metadata->>'FieldName' = 'ActivityField' AND 
    metadata->>'FieldValues' <> '' AND
    metadata->>'FieldValues' IS NOT NULL AND    
    ""ApplicationId"" = @applicationId
GROUP BY 
    metadata->>'FieldValues', 
    metadata->>'FieldValueTexts';
";

            // Dapper maps the FieldId, Name and Total columns onto entity properties with the same
            // names.
            IEnumerable<EtlFarmFieldEntity> etlFarmFields = await _dbContext.Database
              .GetDbConnection()
              .QueryAsync<EtlFarmFieldEntity>(sql, new { applicationId = applicationId });

            IEnumerable<BaseService.Entities.BaseCategoryEntity> categoryActivityFields = await _baseCategoryService.ListAllAsync(applicationId, "category-activity-field");

            List<EtlFarmFieldEntity> entities = new List<EtlFarmFieldEntity>();

            foreach (BaseService.Entities.BaseCategoryEntity categoryActivityField in categoryActivityFields)
            {
                // Totals are taken by FieldId and summed over the query rows that differ only in
                // their stored name text; query rows for ids with no matching category are dropped.
                EtlFarmFieldEntity? find = etlFarmFields
                    .FirstOrDefault(x => x.FieldId == categoryActivityField.Id);

                // A category that no farm uses still gets a row, with Total 0.
                if (find == null)
                {
                    find = new EtlFarmFieldEntity()
                    {
                        FieldId = categoryActivityField.Id,
                        Total = 0,
                    };
                }
                // For example, query rows (id g, text Rice, 3) and (id g, text rice, 2) give the
                // reused first row a Total of 5.
                find.Total = etlFarmFields.Where(x => x.FieldId == categoryActivityField.Id).Sum(x => x.Total);
                // The category's own name replaces the text read from farm metadata.
                find.Name = categoryActivityField.Name;
                find.ApplicationId = applicationId;
                find.CreatedOnDate = DateTime.UtcNow;
                find.CreatedByUserId = actor.UserId;
                find.LastModifiedOnDate = DateTime.UtcNow;
                find.LastModifiedByUserId = actor.UserId;
                entities.Add(find);
            }

            return await _etlFarmFieldRepository.SaveAsync(applicationId, entities);
        }
    }
}
