/*
 * Builds per-ward tallies of craft-village classifications for one application. SaveAsync runs a
 * raw SQL query through Dapper on the Entity Framework context's connection, counting recognized
 * village folders by ward name and classification code. It then loads the application's
 * classification categories and the wards for a fixed province code. It makes one entity per ward,
 * with a dictionary keyed by category code, and writes each counted total into the dictionary of
 * the ward whose name matches. The list is returned; nothing in this method writes to the
 * database.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Dictionary.Business.ProvinceV2;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.ProductTraceability.ExtendBusiness.Helper;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public class CraftVillageDistrictService : ICraftVillageDistrictService
    {
        private readonly TraceabilityExtendDbConext _dbContext;
        private readonly IBaseCategoryService _baseCategoryService;
        private readonly IWardV2Repository _wardV2Repository;

        public CraftVillageDistrictService(TraceabilityExtendDbConext dbContext, IBaseCategoryService baseCategoryService, IWardV2Repository wardV2Repository)
        {
            _dbContext = dbContext;
            _baseCategoryService = baseCategoryService;
            _wardV2Repository = wardV2Repository;
        }

        public async Task<IEnumerable<CraftVillageDistrictEntity>> SaveAsync(Guid applicationId, RequestUser actor)
        {
            var connection = _dbContext.Database.GetDbConnection();
            // m1 is joined to the folders only by application, and the WHERE clause ties it back
            // to the same folder as m3, so each row counts folders that share one ward name and
            // one classification; for example, two folders in ward A classed X give the row (A, X,
            // 2).
            var sql = @"
SELECT m1.StringValue AS WardName,m3.StringValue AS Code,COUNT(1) AS Total
FROM
    [VirtualFolders] v1 JOIN
    [MetadataEntities] m1
    ON
      v1.ApplicationId = @ApplicationId AND
      v1.Type = 'traditional-village-recognize' AND
      v1.IsDeleted = 0 AND
      m1.ApplicationId = @ApplicationId AND
      m1.MetaFieldName = 'WardName'

  JOIN
      [MetadataEntities] m3 ON
      m3.NodeId = v1.Id AND
      m3.ApplicationId = @ApplicationId AND
      m3.MetaFieldName = 'Classification'
WHERE m3.NodeId = m1.NodeId
GROUP BY m3.StringValue,m1.StringValue
";

            var craftVillageModels = await connection.QueryAsync<CraftVillageDistrictModel>(sql, new { ApplicationId = applicationId });

            var categoryEntities = await _baseCategoryService.ListAllAsync(applicationId, "category-craft-village-classification");
            var wards = await _wardV2Repository.FindByProvideCodeAsync("20");
            // Every ward gets an entry even when it has no counts. Its Id is built from the
            // application id followed by the ward name. Its category dictionary starts from the
            // categories' DefaultDictionary and is only overwritten below.
            var result = wards.Select(x => new CraftVillageDistrictEntity
            {
                WardName = x.Name,
                WardId = x.Id.ToString(),
                CreatedByUserId = actor.UserId,
                LastModifiedByUserId = actor.UserId,
                ApplicationId = applicationId,
                CreatedOnDate = DateTime.UtcNow,
                LastModifiedOnDate = DateTime.UtcNow,
                CraftVillages = categoryEntities.DefaultDictionary(),
                Id = GuidUtils.GenerateGuidFromString($"{applicationId}{x.Name}")
            })
            .ToList();

            // Rows are matched to wards by exact name, so a ward name from the metadata that is
            // not in the ward list is dropped. A row whose code matches no category is ignored,
            // and for each category only the first row with that code is used.
            foreach (var craftVillage in craftVillageModels.GroupBy(x => x.WardName))
            {
                var wardEntity = result.FirstOrDefault(x => x.WardName == craftVillage.Key);
                if (wardEntity != null)
                {
                    foreach (var category in categoryEntities)
                    {
                        var add = craftVillage.FirstOrDefault(x => x.Code == category.Code);
                        if (add != null)
                        {
                            // The indexer replaces the value for an existing key, or adds the key
                            // if it is absent.
                            wardEntity.CraftVillages[category.Code] = add.Total;
                        }

                    }
                }
            }

            return result;
        }
    }

    public class CraftVillageDistrictEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string WardId { get; set; }
        public string WardName { get; set; }
        public Dictionary<string, object> CraftVillages { get; set; }
    }

    public class CraftVillageDistrictModel
    {
        public string WardName { get; set; }
        public string Code { get; set; }
        public int Total { get; set; }
    }
}
