/*
 * Checks farm statistics built from farms in the PostgreSQL farm context. The state,
 * activity-field, ward-and-field and labourer-band summaries are computed and stored by SaveAsync
 * and read back by Id with ListAllAsync. The split of farms by classification report is checked as
 * well. Each farm keeps its metadata as serialized Meta tuples, with the activity field's category
 * Id as the value and the labourer count as a string. Seed gives A two active farms and one
 * inactive farm, and gives B one inactive farm that A's state and field counts leave out.
 */
using System.Text.Json;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.Dictionary.Entities;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Musurana.DB;
using GALREVAN.Mussurana.Entities;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLStatisticFarm;
using GALREVAN.ProductTraceability.ExtendBusiness.EtlFarm;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class FarmTests
    {
        private static readonly Guid Crops = Guid.NewGuid(), Livestock = Guid.NewGuid(), Fishery = Guid.NewGuid();
        private static readonly RequestUser Actor = new RequestUser { UserId = Guid.NewGuid() };

        /// <summary>
        /// A null field stores an empty ActivityField value. Its text is always x, so field counts
        /// can come only from the value.
        /// </summary>
        private static Farm NewFarm(Guid app, string name, bool active, WardV2Ref ward, Guid? field, string labourers) => new Farm
        {
            Id = Guid.NewGuid(), ApplicationId = app, Name = name, OwnerName = "Chủ " + name, IsActive = active, WardId = ward.Id, WardName = ward.Name,
            MetadataJson = JsonSerializer.Serialize(Meta(("ActivityField", field?.ToString() ?? "", "x"), ("NumOfLaborerNotRegular", labourers, null)))
        };

        /// <summary>
        /// Holds a ward's Id as a string and its name, as a farm stores them; an empty pair gives a
        /// farm with no ward.
        /// </summary>
        private record WardV2Ref(string Id, string Name);

        /// <summary>
        /// Activity fields of A: Trồng trọt (TT), Chăn nuôi (CN), Thủy sản (TS). Farms of A: active Một
        /// (ward 1, TT, 5 labourers), active Hai (ward 1, CN, 30), inactive Ba (ward 2, TT, 45); of B:
        /// inactive Bốn (no field, 70).
        /// </summary>
        private static void Seed(TestHost host)
        {
            // Fields are categories of A, not of Root. Their codes key the ward-and-field rows.
            BaseCategoryEntity Field(Guid id, string code, string name) => new BaseCategoryEntity { Id = id, Code = code, Name = name, Type = "category-activity-field", ApplicationId = host.AppA };
            host.Save<BaseServiceDbContext>(Field(Crops, "TT", "Trồng trọt"), Field(Livestock, "CN", "Chăn nuôi"), Field(Fishery, "TS", "Thủy sản"));
            WardV2Ref ward1 = new(host.Ward1.Id.ToString(), host.Ward1.Name), ward2 = new(host.Ward2.Id.ToString(), host.Ward2.Name);
            host.Save<MussuranaPostgresDbContext>(
                NewFarm(host.AppA, "Một", true, ward1, Crops, "5"), NewFarm(host.AppA, "Hai", true, ward1, Livestock, "30"),
                NewFarm(host.AppA, "Ba", false, ward2, Crops, "45"), NewFarm(host.AppB, "Bốn", false, ward2, null, "70"));
        }

        [Fact]
        public async Task FarmState_SaveAsync_StoresBothStates_AndASecondSaveTheSameDayUpdates()
        {
            using var host = new TestHost();
            Seed(host);
            var service = host.Get<IEtlFarmStateService>();

            var first = (await service.SaveAsync(host.AppA, Actor)).ToList();
            // Ba is A's only inactive farm, and Một and Hai are active. 1 of 3 (33.3) is expected
            // as 33 and 2 of 3 (66.7) as 67, so percentages are whole numbers.
            Assert.Equal(new[] { "Không hoạt động|1|33", "Đang hoạt động|2|67" }, first.Select(x => $"{x.Name}|{x.Total}|{x.Percentage}"));
            host.Save<MussuranaPostgresDbContext>(NewFarm(host.AppA, "Năm", false, new WardV2Ref("", ""), null, "1"));
            var second = await service.SaveAsync(host.AppA, Actor);

            // The second save returns the first save's Ids, so it updates those rows rather than
            // adding new ones.
            Assert.Equal(first.Select(x => x.Id), second.Select(x => x.Id));
            var stored = await service.ListAllAsync(host.AppA, first.Select(x => x.Id));
            // Sorting on the active flag puts Không hoạt động first. With Năm added, 2 of 4 in
            // each state gives 50.
            Assert.Equal(new[] { "Không hoạt động|2|50", "Đang hoạt động|2|50" }, stored.OrderBy(x => x.Name == "Đang hoạt động").Select(x => $"{x.Name}|{x.Total}|{x.Percentage}"));
            // An application with no farms still gets both states, with totals and percentages of
            // 0.
            Assert.Equal(new[] { "Không hoạt động|0|0", "Đang hoạt động|0|0" }, (await service.SaveAsync(Guid.NewGuid(), Actor)).Select(x => $"{x.Name}|{x.Total}|{x.Percentage}"));
        }

        [Fact]
        public async Task FarmField_SaveAsync_CountsFarmsPerActivityField_AndListAllAsyncReadsThemBack()
        {
            using var host = new TestHost();
            Seed(host);
            var hai = NewFarm(host.AppA, "Hai B", true, new WardV2Ref("", ""), null, "1");
            // Hai B's only metadata field has the text Trồng trọt instead of x and has no labourer
            // count.
            hai.MetadataJson = JsonSerializer.Serialize(Meta(("ActivityField", Crops.ToString(), "Trồng trọt")));
            host.Save<MussuranaPostgresDbContext>(hai);
            var service = host.Get<IEtlFarmFieldService>();

            var saved = await service.SaveAsync(host.AppA, Actor);
            var stored = await service.ListAllAsync(host.AppA, saved.Select(x => x.Id));

            // Trồng trọt counts Một, Ba and Hai B, giving 3. Chăn nuôi counts Hai, and Thủy sản
            // keeps a row with 0.
            Assert.Equal(new[] { "Chăn nuôi|1", "Thủy sản|0", "Trồng trọt|3" }, stored.Select(x => $"{x.Name}|{x.Total}").OrderBy(x => x));
            // The Ids saved for A find nothing when read under B.
            Assert.Empty(await service.ListAllAsync(host.AppB, saved.Select(x => x.Id)));
        }

        [Fact]
        public async Task FarmDistrictField_SaveAsync_CountsFarmsPerWardAndActivityFieldCode()
        {
            using var host = new TestHost();
            Seed(host);
            // A second ward of the province with the same name as ward 1.
            var twin = new WardV2 { Id = Guid.NewGuid(), WardCode = "20003", Name = host.Ward1.Name, ProvinceCode = "20" };
            host.Save<DictionarySqlDbContext>(twin);
            host.Save<MussuranaPostgresDbContext>(NewFarm(host.AppA, "Bảy", true, new WardV2Ref(twin.Id.ToString(), twin.Name), Fishery, "1"));

            var rows = await host.Get<IEtlFarmDistrictFieldService>().SaveAsync(host.AppA, Actor);

            // Rows are keyed by ward Id and mapped back to codes here. 20001 has Một (TT) and Hai
            // (CN), and 20002 has the inactive Ba (TT). 20003 holds Bảy (TS) apart from ward 1,
            // despite the shared name. Single throws if a WardId matches no ward.
            Assert.Equal(new[] { "20001|CN=1,TS=0,TT=1", "20002|CN=0,TS=0,TT=1", "20003|CN=0,TS=1,TT=0" },
                rows.Select(x => $"{new[] { host.Ward1, host.Ward2, twin }.Single(w => w.Id.ToString() == x.WardId).WardCode}|{string.Join(",", x.ActivityFields.OrderBy(f => f.Key).Select(f => $"{f.Key}={f.Value}"))}").OrderBy(x => x));
            Assert.Equal(3, rows.Select(x => x.Id).Distinct().Count());
        }

        [Fact]
        public async Task GetFarmAsync_SplitsFarmsByClassificationReportOfTheYear()
        {
            using var host = new TestHost();
            Seed(host);
            // A report names its year in Name and its farm by name in the Farm field, dated the
            // first of December of that year.
            NodeEntity Report(string year, string farm) => new NodeEntity { Id = Guid.NewGuid(), Type = "field-classification-report", ApplicationId = host.AppA, Name = year,
                MetadataObj = Meta(("Farm", farm, null), ("ReportDate", year + "-12-01", null)) };
            host.Save<FileMngDataContext>(Report("2025", "Một"), Report("2024", "Hai"));
            var service = host.Get<IFarmStatisticsService>();

            var year2025 = await service.GetFarmAsync(host.AppA, "2025");
            var allYears = await service.GetFarmAsync(host.AppA, "");

            // For 2025 only Một is declared, with owner Chủ Một and the report date. Hai's report
            // is from 2024, so Hai joins Ba as not yet declared.
            Assert.Equal("Một|Chủ Một|2025-12-01", string.Join(";", year2025.EnteredDeclaration.Select(x => $"{x.Name}|{x.OwnerName}|{x.Date}")));
            Assert.Equal(new[] { "Ba", "Hai" }, year2025.EnteredNotYetDeclaration.Select(x => x.Name).OrderBy(x => x));
            // With an empty year both reports count, which leaves Ba as the only undeclared farm.
            Assert.Equal(new[] { "Hai", "Một" }, allYears.EnteredDeclaration.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal("Ba", Assert.Single(allYears.EnteredNotYetDeclaration).Name);
        }

        [Fact]
        public async Task FarmWorker_SaveAsync_StoresTheFourLabourerBandsInOrder()
        {
            using var host = new TestHost();
            Seed(host);
            host.Save<MussuranaPostgresDbContext>(NewFarm(host.AppA, "Sáu", true, new WardV2Ref("", ""), null, "8"));
            var service = host.Get<IETLStatisticFarmWorkerServices>();

            var saved = (await service.SaveAsync(host.AppA)).ToList();
            var stored = await service.ListAllAsync(host.AppA, saved.Select(x => x.Id));

            // Under 10 holds Một's 5 and Sáu's 8. Hai's 30 falls in Từ 10 đến 30, not in the next
            // band, which holds Ba's 45. The only seeded farm over 50 is B's Bốn, with 70.
            Assert.Equal(new[] { "Dưới 10|2", "Từ 10 đến 30|1", "Từ 30 đến 50|1", "Trên 50|1" }, saved.Select(x => $"{x.Name}|{x.SystemWorkerDataCount}"));
            // Reading the rows back by Id gives the same counts; order is ignored there.
            Assert.Equal(saved.Select(x => $"{x.Id}|{x.SystemWorkerDataCount}").OrderBy(x => x), stored.Select(x => $"{x.Id}|{x.SystemWorkerDataCount}").OrderBy(x => x));
        }
    }
}
