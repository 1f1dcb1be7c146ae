/*
 * Checks craft-village summaries. Villages are saved as nodes of A through INodeService,
 * IETLCraftVillageService counts them per occupation and classification, and
 * IETLCraftVillageRepository stores and lists those counts per application. The tests expect
 * SaveAsync to store what it computes, GetAllAsync to store nothing, and a missing classification
 * to select only unclassified summaries. ICraftVillageDistrictService's per-ward counts by
 * classification code are checked separately.
 */
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLCraftVillage;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class CraftVillageTests
    {
        private const string Type = "craft-village-information";
        private static readonly RequestUser Actor = new RequestUser { UserId = Guid.NewGuid() };

        /// <summary>
        /// RuralOccupation holds the value r with the occupation as its text, and the node's Name
        /// repeats the occupation. Classification is added only when given, so null leaves the
        /// field out rather than empty.
        /// </summary>
        private static async Task Village(TestHost host, string type, string occupation, string classification, string ward, bool deleted = false)
        {
            var meta = Meta(("RuralOccupation", "r", occupation), ("WardName", ward, null));
            if (classification != null)
            {
                meta.AddRange(Meta(("Classification", classification, null)));
            }
            await host.Get<INodeService>().SaveAsync(host.AppA, new NodeEntity { Type = type, Name = occupation, MetadataObj = meta, IsDeleted = deleted }, Actor);
        }

        /// <summary>
        /// Villages of A: two of Gốm (A), one of Mây tre (B), one of Dệt with no classification,
        /// and one node without metadata.
        /// </summary>
        private static async Task Seed(TestHost host)
        {
            // This node has no metadata and is expected back as the summary ||0.
            await host.Get<INodeService>().SaveAsync(host.AppA, new NodeEntity { Type = Type, Name = "Không rõ" }, Actor);
            await Village(host, Type, "Gốm", "A", "Phường Một");
            await Village(host, Type, "Gốm", "A", "Xã Hai");
            await Village(host, Type, "Mây tre", "B", "Phường Một");
            await Village(host, Type, "Dệt", null, "Xã Hai");
        }

        private static IEnumerable<string> Rows(IEnumerable<ETLCraftVillageEntity> rows) => rows.Select(x => $"{x.Name}|{x.Classify}|{x.VillageCount}").OrderBy(x => x);

        [Fact]
        public async Task SaveAsync_StoresOneSummaryPerOccupationAndClassification_ReadBackByClassification()
        {
            using var host = new TestHost();
            await Seed(host);
            // B's own Gốm A summary, which A's save must leave at 9.
            await host.Get<IETLCraftVillageRepository>().SaveAsync(host.AppB, new ETLCraftVillageEntity { ApplicationId = host.AppB, Name = "Gốm", Classify = "A", VillageCount = 9 });
            var service = host.Get<IETLCraftVillageService>();

            Assert.Equal(5, (await service.SaveAsync(host.AppA, Type, Actor)).Count());
            // A third Gốm A village is added after the save. The next read, given type and actor,
            // is expected to count it, giving 3.
            await Village(host, Type, "Gốm", "A", "Phường Một");

            Assert.Equal(new[] { "Gốm|A|3" }, Rows(await service.ListAllAsync(host.AppA, "A", Type, Actor)));
            Assert.Equal(new[] { "Mây tre|B|1" }, Rows(await service.ListAllAsync(host.AppA, "B")));
            // Null lists only the unclassified summaries: Dệt and the node without metadata.
            Assert.Equal(new[] { "||0", "Dệt||1" }, Rows(await service.ListAllAsync(host.AppA, null)));
            Assert.Equal(new[] { "Gốm|A|9" }, Rows(await service.ListAllAsync(host.AppB, "A")));
        }

        [Fact]
        public async Task RepositoryBatchSave_UpdatesTheSummaryOfTheSameNameAndClassification_AndAddsTheOthers()
        {
            using var host = new TestHost();
            await Seed(host);
            await host.Get<IETLCraftVillageService>().SaveAsync(host.AppA, Type, Actor);
            var repository = host.Get<IETLCraftVillageRepository>();
            ETLCraftVillageEntity Summary(string name, string classify, int count) => new ETLCraftVillageEntity { ApplicationId = host.AppA, Name = name, Classify = classify, VillageCount = count };

            await repository.SaveAsync(host.AppB, new[] { new ETLCraftVillageEntity { ApplicationId = host.AppB, Name = "Sơn mài", Classify = "A", VillageCount = 5 } });

            // Gốm A 7 replaces the stored 2. Sơn mài A is new for A even though B has one. Mây tre
            // A is new because A's stored Mây tre is class B.
            var saved = await repository.SaveAsync(host.AppA, new[] { Summary("Gốm", "A", 7), Summary("Sơn mài", "A", 1), Summary("Mây tre", "A", 4) });

            Assert.Equal(3, saved.Count());
            Assert.Equal(new[] { "Gốm|A|7", "Mây tre|A|4", "Sơn mài|A|1" }, Rows(await repository.ListAllAsync(host.AppA, "A")));
            // A's Mây tre B summary and B's Sơn mài summary keep their counts.
            Assert.Equal(new[] { "Mây tre|B|1" }, Rows(await repository.ListAllAsync(host.AppA, "B")));
            Assert.Equal(new[] { "Sơn mài|A|5" }, Rows(await repository.ListAllAsync(host.AppB, "A")));
        }

        [Fact]
        public async Task GetAllAsync_ComputesSummariesWithoutStoringThem_FilteredByClassification()
        {
            using var host = new TestHost();
            await Seed(host);
            var service = host.Get<IETLCraftVillageService>();

            var classA = await service.GetAllAsync(host.AppA, new ETLCraftVillageQueryModel { Type = Type, Classify = "A" }, Actor);
            var unclassified = await service.GetAllAsync(host.AppA, new ETLCraftVillageQueryModel { Type = Type }, Actor);

            Assert.Equal(new[] { "Gốm|A|2" }, Rows(classA));
            // Without Classify, as with null above, only unclassified summaries come back.
            Assert.Equal(new[] { "||0", "Dệt||1" }, Rows(unclassified));
            // GetAllAsync stored nothing for A.
            Assert.Empty(await service.ListAllAsync(host.AppA, "A"));
        }

        [Fact]
        public async Task CraftVillageDistrict_SaveAsync_CountsRecognisedVillagesPerWardAndClassificationCode()
        {
            using var host = new TestHost();
            // Each of A's classification codes gets a key in every ward row, with 0 when no
            // village has that code.
            host.Save<BaseServiceDbContext>(
                new BaseCategoryEntity { Id = Guid.NewGuid(), Code = "LN1", Type = "category-craft-village-classification", ApplicationId = host.AppA },
                new BaseCategoryEntity { Id = Guid.NewGuid(), Code = "LN2", Type = "category-craft-village-classification", ApplicationId = host.AppA });
            const string recognised = "traditional-village-recognize";
            await Village(host, recognised, "Gốm", "LN1", "Phường Một");
            await Village(host, recognised, "Dệt", "LN1", "Phường Một");
            await Village(host, recognised, "Mây tre", "LN2", "Xã Hai");
            await Village(host, recognised, "Sơn", "LN2", "Xã Hai", deleted: true);
            await Village(host, Type, "Gốm", "LN2", "Xã Hai");

            var rows = await host.Get<ICraftVillageDistrictService>().SaveAsync(host.AppA, Actor);

            // Phường Một has Gốm and Dệt under LN1. Xã Hai keeps only Mây tre under LN2, because
            // Sơn is deleted and the last Gốm is of the information type.
            Assert.Equal(new[] { "Phường Một|LN1=2,LN2=0", "Xã Hai|LN1=0,LN2=1" },
                rows.Select(x => $"{x.WardName}|{string.Join(",", x.CraftVillages.OrderBy(f => f.Key).Select(f => $"{f.Key}={f.Value}"))}").OrderBy(x => x));
        }
    }
}
