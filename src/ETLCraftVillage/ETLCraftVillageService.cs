/*
 * Builds occupation summaries from the nodes a user can see. Each summary pairs a node's
 * RuralOccupation text and Classification value with a count of matching nodes. SaveAsync and
 * GetAllAsync both fetch nodes of one type through the node service and read those two metadata
 * fields. SaveAsync passes every summary to the repository. GetAllAsync stores nothing and returns
 * one summary per Name and Classify pair. The four-argument ListAllAsync runs SaveAsync first, so
 * the repository is written before it is read.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage
{
    public class ETLCraftVillageService : IETLCraftVillageService
    {
        private readonly IETLCraftVillageRepository _etlcraftVillageRepository;
        private readonly TraceabilityExtendDbConext _dbContext;
        private readonly INodeService _nodeService;
        public ETLCraftVillageService(IETLCraftVillageRepository etlcraftVillageRepository, TraceabilityExtendDbConext dbContext, INodeService nodeService)
        {
            _etlcraftVillageRepository = etlcraftVillageRepository;
            _dbContext = dbContext;
            _nodeService = nodeService;
        }

        public async Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId, string classify)
        {
            return await _etlcraftVillageRepository.ListAllAsync(applicationId, classify);
        }

        /// <summary>
        /// SaveAsync runs with type before the read, so each call writes one entity per fetched
        /// node; classify narrows only what is read back, not what is saved.
        /// </summary>
        public async Task<IEnumerable<ETLCraftVillageEntity>> ListAllAsync(Guid applicationId,string classify,string type,RequestUser actor)
        {
            await SaveAsync(applicationId, type, actor);
            return await _etlcraftVillageRepository.ListAllAsync(applicationId, classify);
        }
        /// <summary>
        /// Creates one entity per node, not per distinct pair, so nodes sharing both values yield
        /// entities with equal Name, Classify and count. Whether those repeats are merged is left
        /// to the repository.
        /// </summary>
        public async Task<IEnumerable<ETLCraftVillageEntity>> SaveAsync(Guid applicationId,string type, RequestUser actor)
        {
            var res = new List<ETLCraftVillageEntity>();
            // Only one call is made with a page size of 10000, so at most one page of nodes is
            // saved and counted.
            var queryModel = new NodeQueryModel() { PageSize = 10000,Type=type };
            var nodelist = (await _nodeService.GetNodesByUserAsync(applicationId, actor, queryModel)).Content;
            foreach (var item in nodelist)
            {
                var etlcraftVillage = new ETLCraftVillageEntity();
                etlcraftVillage.ApplicationId = applicationId;
                etlcraftVillage.CreatedOnDate = DateTime.UtcNow;
                etlcraftVillage.CreatedByUserId = actor.UserId;
                etlcraftVillage.LastModifiedOnDate = DateTime.UtcNow;
                etlcraftVillage.LastModifiedByUserId = actor.UserId;
                // The name comes from FieldValueTexts and the classification from FieldValues. A
                // missing field or null metadata gives "" for either.
                etlcraftVillage.Name = item.MetadataObj?.Find(m => { return m.FieldName == "RuralOccupation"; })?.FieldValueTexts ?? "";
                etlcraftVillage.Classify = item.MetadataObj?.Find(m => { return m.FieldName == "Classification"; })?.FieldValues ?? "";
                // Counts every node in the list whose RuralOccupation text equals this Name and
                // whose Classification equals this Classify, so nodes sharing both get the same
                // count. Example: three nodes with the same occupation and classification each
                // carry VillageCount 3. A node with no RuralOccupation gets Name "" and a count of zero.
                etlcraftVillage.VillageCount = nodelist.Where(m => m.MetadataObj?.Any(i => i.FieldName == "RuralOccupation"&&i.FieldValueTexts== etlcraftVillage.Name) == true
                    && (m.MetadataObj.Find(i => i.FieldName == "Classification")?.FieldValues ?? "") == etlcraftVillage.Classify).Count();
                // Entities for which the repository returns null are left out of the result, so
                // the result may hold fewer entries than there are nodes.
                var saved = await _etlcraftVillageRepository.SaveAsync(applicationId, etlcraftVillage);
                if (saved != null)
                {
                    res.Add(saved);
                }
            }
            return res;
        }

        public async Task<IEnumerable<ETLCraftVillageEntity>> GetAllAsync(Guid applicationId, ETLCraftVillageQueryModel queryModel, RequestUser actor)
        {
            var res = new List<ETLCraftVillageEntity>();
            var nodeQueryModel = new NodeQueryModel() { PageSize = 10000, Type = queryModel.Type };
            var nodelist = (await _nodeService.GetNodesByUserAsync(applicationId, actor, nodeQueryModel)).Content;
            foreach (var item in nodelist)
            {
                var etlcraftVillage = new ETLCraftVillageEntity();
                etlcraftVillage.ApplicationId = applicationId;
                etlcraftVillage.CreatedOnDate = DateTime.UtcNow;
                etlcraftVillage.CreatedByUserId = actor.UserId;
                etlcraftVillage.LastModifiedOnDate = DateTime.UtcNow;
                etlcraftVillage.LastModifiedByUserId = actor.UserId;
                etlcraftVillage.Name = item.MetadataObj?.Find(m => { return m.FieldName == "RuralOccupation"; })?.FieldValueTexts ?? "";
                etlcraftVillage.Classify = item.MetadataObj?.Find(m => { return m.FieldName == "Classification"; })?.FieldValues ?? "";
                etlcraftVillage.VillageCount = nodelist.Where(m => m.MetadataObj?.Any(i => i.FieldName == "RuralOccupation" && i.FieldValueTexts == etlcraftVillage.Name) == true
                    && (m.MetadataObj.Find(i => i.FieldName == "Classification")?.FieldValues ?? "") == etlcraftVillage.Classify).Count();
                // Keeps only the first entity for each Name and Classify pair. Dropping the others
                // loses nothing because their counts are identical. Example: five nodes spread
                // over two pairs give two entities.
                if (!res.Any(item => item.Name == etlcraftVillage.Name && item.Classify == etlcraftVillage.Classify))
                {
                    res.Add(etlcraftVillage);
                }
            }
           
            // A null or empty Classify does not mean "all". It selects only entities whose
            // Classify is "", that is, nodes with no or empty Classification.
            if(!String.IsNullOrEmpty(queryModel.Classify))
            {
              res=res.Where(m=>m.Classify==queryModel.Classify).ToList();
            }
            else
            {
               res=res.Where(m=>m.Classify=="").ToList();
            }
            return  res;
        }
    }
}
