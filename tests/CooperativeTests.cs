/*
 * Checks ICooperativeService's counts against small seeded data: each test builds and disposes its
 * own TestHost, saves categories and records into the host's contexts, and compares labelled
 * counts. Seed's cooperatives name their ward either by ward code or by the ward's Id, and the
 * expectations put both forms under the same ward code. In the by-model and by-field tests, a
 * super user sees every ward, while other users see only the wards whose codes are among their
 * roles.
 */
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.DbSqlServer;
using GALREVAN.Dictionary.Entities;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendBusiness.Cooperatives;
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class CooperativeTests
    {
        /// <summary>
        /// These Ids are fixed for the class, so a record's FieldOfActivity or Model value points
        /// at the category Seed saved under that Id.
        /// </summary>
        private static readonly Guid Crops = Guid.NewGuid(), Livestock = Guid.NewGuid(), Service = Guid.NewGuid(), Production = Guid.NewGuid();

        /// <summary>
        /// Root categories: activity fields Trồng trọt and Chăn nuôi, models Dịch vụ and Sản xuất, scales
        /// 1-10, 10-20 and 21-50. Cooperatives of A: a union of 10 members (Trồng trọt, Dịch vụ) in ward 1
        /// by code, one of "abc" members (Trồng trọt, Sản xuất) in ward 2 by Id, one of 25 members
        /// (Chăn nuôi, Dịch vụ) in ward 2 by code.
        /// </summary>
        public static void Seed(TestHost host)
        {
            BaseCategoryEntity Category(Guid id, string name, string type, params (string, string, string)[] meta) =>
                new BaseCategoryEntity { Id = id, Name = name, Type = type, ApplicationId = Root, MetadataContentObjs = Meta(meta) };
            // EnterpriseType always holds the value e. Only the union, the one call that passes
            // enterpriseType, gives it a text.
            ResPartnerEntity Cooperative(string ward, Guid field, string members, Guid model, string enterpriseType = null) =>
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = host.AppA, Ward = ward,
                    MetadataObj = Meta(("FieldOfActivity", field.ToString(), null), ("MemberQuantity", members, null), ("Model", model.ToString(), null), ("EnterpriseType", "e", enterpriseType)) };
            host.Save<BaseServiceDbContext>(
                Category(Crops, "Trồng trọt", "category-activity-field"), Category(Livestock, "Chăn nuôi", "category-activity-field"),
                Category(Service, "Dịch vụ", "category-cooperative-model"), Category(Production, "Sản xuất", "category-cooperative-model"),
                Category(Guid.NewGuid(), "1-10", "category-cooperative-scale", ("MembersNumFrom", "1", null), ("MembersNumTo", "10", null)),
                Category(Guid.NewGuid(), "10-20", "category-cooperative-scale", ("MembersNumFrom", "10", null), ("MembersNumTo", "20", null)),
                Category(Guid.NewGuid(), "21-50", "category-cooperative-scale", ("MembersNumFrom", "21", null), ("MembersNumTo", "50", null)),
                Cooperative("20001", Crops, "10", Service, "Liên hiệp hợp tác xã"),
                Cooperative(host.Ward2.Id.ToString(), Crops, "abc", Production),
                Cooperative("20002", Livestock, "25", Service));
        }

        /// <summary>
        /// Rows come back as string-keyed dictionaries holding WardCode, Label and one column per
        /// activity field, here trongtrot and channuoi. A missing key throws, and sorting removes
        /// any dependence on row order.
        /// </summary>
        private static List<string> Table(List<object> rows) =>
            rows.Cast<IDictionary<string, object>>().Select(x => $"{x["WardCode"]}|{x["Label"]}|{x["trongtrot"]}|{x["channuoi"]}").OrderBy(x => x).ToList();

        /// <summary>
        /// ToDictionary throws on a repeated label, so a result that lists the same category twice
        /// fails the test.
        /// </summary>
        private static Dictionary<string, int> Counts(IEnumerable<ETLGenteralResponse> rows) => rows.ToDictionary(x => x.Label, x => x.Value);

        [Fact]
        public async Task GetAllAsync_BuildsOneRowPerWardWithAColumnPerActivityField()
        {
            using var host = new TestHost();
            Seed(host);
            ResPartnerEntity Member(string ward, Guid field, string members) => new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-member",
                ApplicationId = host.AppA, Ward = ward, MetadataObj = Meta(("FieldOfActivity", field.ToString(), null), ("MemberQuantity", members, null)) };
            // The members are 7 at code 20001 and 3 at ward 1's Id, both Trồng trọt, and the
            // non-number x at 20002.
            host.Save<BaseServiceDbContext>(Member("20001", Crops, "7"), Member(host.Ward1.Id.ToString(), Crops, "3"), Member("20002", Livestock, "x"));
            var service = host.Get<ICooperativeService>();
            var apps = new[] { host.AppA };

            // Information rows count cooperatives. 20001 has the first (Trồng trọt). 20002 has the
            // second, stored by Id (Trồng trọt), and the third (Chăn nuôi), which gives 1|1.
            Assert.Equal(new[] { "20001|Phường Một|1|0", "20002|Xã Hai|1|1" }, Table(await service.GetAllAsync(apps, "cooperative-infomation")));
            // Member rows sum MemberQuantity instead: 7 + 3 = 10 in 20001. The x adds nothing, yet
            // 20002 still gets a row of zeros.
            Assert.Equal(new[] { "20001|Phường Một|10|0", "20002|Xã Hai|0|0" }, Table(await service.GetAllAsync(apps, "cooperative-member")));
            // Only the first cooperative counts here; it is the one whose EnterpriseType text is
            // Liên hiệp hợp tác xã.
            Assert.Equal(new[] { "20001|Phường Một|1|0", "20002|Xã Hai|0|0" }, Table(await service.GetAllAsync(apps, "cooperatives-union")));
        }

        [Fact]
        public async Task GetScaleAsync_CountsCooperativesInEachClosedBand()
        {
            using var host = new TestHost();
            Seed(host);

            var scale = await host.Get<ICooperativeService>().GetScaleAsync(new[] { host.AppA }, new CooperativeStatisticQueryModel(), new RequestUser { IsSuperUser = true });

            // Bands are closed at both ends: 10 falls in 1-10 and in 10-20, 25 falls in 21-50, and
            // abc falls in none.
            Assert.Equal(new Dictionary<string, int> { ["1-10"] = 1, ["10-20"] = 1, ["21-50"] = 1 }, Counts(scale));
        }

        [Fact]
        public async Task GetByModelAsync_IsLimitedToTheWardsAmongTheUserRoles()
        {
            using var host = new TestHost();
            Seed(host);

            var service = host.Get<ICooperativeService>();

            // Role 20002 gives the second cooperative (Sản xuất), stored under ward 2's Id, and
            // the third (Dịch vụ), stored under the code.
            var models = await service.GetByModelAsync(new[] { host.AppA }, new CooperativeStatisticQueryModel(), new RequestUser { ListRoles = new List<string> { "20002" } });

            Assert.Equal(new Dictionary<string, int> { ["Dịch vụ"] = 1, ["Sản xuất"] = 1 }, Counts(models));
            // Roles that are no ward give no cooperatives, unless the user is a super user.
            Assert.All(await service.GetByModelAsync(new[] { host.AppA }, new CooperativeStatisticQueryModel(), new RequestUser { ListRoles = new List<string> { "admin" } }), x => Assert.Equal(0, x.Value));
            // The super user's count of 2 adds the first cooperative, in 20001.
            Assert.Equal(2, Counts(await service.GetByModelAsync(new[] { host.AppA }, new CooperativeStatisticQueryModel(), new RequestUser { IsSuperUser = true }))["Dịch vụ"]);
        }

        [Fact]
        public async Task GetByFieldOfActivityAsync_IsLimitedToTheWardsAndDistrictsTheQueryNames()
        {
            using var host = new TestHost();
            Seed(host);
            var service = host.Get<ICooperativeService>();
            var apps = new[] { host.AppA };

            // Code 20001 in Wards takes the first cooperative. Ward 2's Id in Districts takes the
            // second, stored under that Id, but not the third, stored under code 20002. The result
            // is Trồng trọt 2, Chăn nuôi 0.
            var byWard = await service.GetByFieldOfActivityAsync(apps, new CooperativeStatisticQueryModel { Wards = new List<string> { "20001" }, Districts = new List<string> { host.Ward2.Id.ToString() } }, new RequestUser { IsSuperUser = true });
            // The queried ward 20001 is not among the user's roles, so the query cannot widen the
            // result past those roles.
            var narrowed = await service.GetByFieldOfActivityAsync(apps, new CooperativeStatisticQueryModel { Wards = new List<string> { "20001" } }, new RequestUser { ListRoles = new List<string> { "20002" } });

            Assert.Equal(new Dictionary<string, int> { ["Trồng trọt"] = 2, ["Chăn nuôi"] = 0 }, Counts(byWard));
            Assert.All(narrowed, x => Assert.Equal(0, x.Value));
        }

        [Fact]
        public async Task GetByRatingAsync_CountsThisYearsRatingReportsPerClassification()
        {
            using var host = new TestHost();
            Guid good = Guid.NewGuid(), fair = Guid.NewGuid();
            host.Save<BaseServiceDbContext>(
                new BaseCategoryEntity { Id = good, Name = "Tốt", Type = "category-classification", ApplicationId = Root },
                new BaseCategoryEntity { Id = fair, Name = "Khá", Type = "category-classification", ApplicationId = Root });
            NodeEntity Report(Guid result, int year) => new NodeEntity { Id = Guid.NewGuid(), Type = "rating-result-report", ApplicationId = host.AppA,
                MetadataObj = Meta(("AssessmentResult", result.ToString(), null), ("ReportYear", year.ToString(), null)) };
            // This saves two Tốt reports dated this year, one Khá report dated last year and one
            // report with no metadata.
            host.Save<FileMngDataContext>(Report(good, DateTime.Now.Year), Report(good, DateTime.Now.Year), Report(fair, DateTime.Now.Year - 1),
                new NodeEntity { Id = Guid.NewGuid(), Type = "rating-result-report", ApplicationId = host.AppA });

            var rating = await host.Get<ICooperativeService>().GetByRatingAsync(new[] { host.AppA }, new CooperativeStatisticQueryModel(), new RequestUser());

            // Only this year's reports count, so Khá is 0. A RequestUser with no roles still gets
            // counts here.
            Assert.Equal(new Dictionary<string, int> { ["Tốt"] = 2, ["Khá"] = 0 }, Counts(rating));
        }

        [Fact]
        public async Task GetWardByRoleAsync_AndGetDistrictsByRoleAsync_ReturnThoseWhoseCodesAreRoles()
        {
            using var host = new TestHost();
            host.Save<DictionarySqlDbContext>(new District { Id = Guid.NewGuid(), MaQuanHuyen = "201", MaTinhThanhPho = "20" }, new District { Id = Guid.NewGuid(), MaQuanHuyen = "202", MaTinhThanhPho = "20" });
            var service = host.Get<ICooperativeService>();
            // Each lookup keeps only the roles that are its own codes: 20002 as a ward and 201 as
            // a district. The code 202 and the role admin match nothing.
            var actor = new RequestUser { ListRoles = new List<string> { "20002", "201", "admin" } };

            Assert.Equal("20002", Assert.Single(await service.GetWardByRoleAsync(actor)).WardCode);
            Assert.Equal("201", Assert.Single(await service.GetDistrictsByRoleAsync(actor)).MaQuanHuyen);
            // A user with no roles gets an empty list, not every ward.
            Assert.Empty(await service.GetWardByRoleAsync(new RequestUser()));
        }
    }
}
