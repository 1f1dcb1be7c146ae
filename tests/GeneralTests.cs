/*
 * Tests of the general statistics service. Seed fills the base, file, farm and application stores
 * for applications A and B. RefreshAsync turns those rows into ETL rows per application and ward.
 * GetAllAync reads them back summed by label and type and limited to the caller's wards. Each test
 * builds its own TestHost, so seeded rows never leak between tests.
 */
using GALREVAN.ApplicationMng.Db;
using GALREVAN.ApplicationMng.Entities;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Musurana.DB;
using GALREVAN.Mussurana.Entities;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLGeneral;
using GALREVAN.ProductTraceability.ExtendDb;
using GALREVAN.ProductTraceability.ExtendEntities.Model.General;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class GeneralTests
    {
        /// <summary>
        /// Used both as the activity-field category's Id and as two cooperatives' FieldOfActivity
        /// value, so group-enterprise rows read back under the category name Trồng trọt.
        /// </summary>
        private static readonly Guid Field = Guid.NewGuid();

        /// <summary>
        /// B (no ward code): cooperatives in ward 1 by code (new this year) and in ward 2 by Id
        /// (dissolved), one without a ward, a rural-industry base and a farming area in ward 2, a craft
        /// village in ward 1. A (ward 20001): one cooperative. Farms: two of A, one of B, one elsewhere.
        /// </summary>
        private static void Seed(TestHost host)
        {
            string fieldId = Field.ToString();
            // Each B partner tests one ward rule. The first names ward 20001 by code and was
            // founded today, so it counts as New. The second names ward 2 by Guid and carries the
            // dissolved status text. The third has a blank ward and drops out of the totals. The
            // farming area gives 20002 only as metadata text, with x as the value.
            host.Save<BaseServiceDbContext>(
                new BaseCategoryEntity { Id = Field, Name = "Trồng trọt", Type = "category-activity-field", ApplicationId = host.AppB },
                new BaseCategoryEntity { Id = Guid.NewGuid(), Type = "farming-area", ApplicationId = host.AppB, MetadataContentObjs = Meta(("Ward", "x", "20002")) },
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = host.AppB, Ward = "20001",
                    MetadataObj = Meta(("FieldOfActivity", fieldId, null), ("EstablishedDate", DateTime.Now.ToString("yyyy-MM-dd"), null)) },
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = host.AppB, Ward = host.Ward2.Id.ToString(),
                    MetadataObj = Meta(("FieldOfActivity", fieldId, null), ("EstablishedDate", "2001-05-01", null), ("Status", "s", "Đã giải thể")) },
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = host.AppB, Ward = " " },
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "craft-village-industry-base", ApplicationId = host.AppB, Ward = "20002" },
                new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = host.AppA, Ward = "20001" });
            // Ward 1 is given by Guid inside metadata, so a reader limited to 20002 later sees a
            // craft-village count of 0.
            host.Save<FileMngDataContext>(new NodeEntity { Id = Guid.NewGuid(), Type = "craft-village-information", ApplicationId = host.AppB,
                MetadataObj = Meta(("Ward", host.Ward1.Id.ToString(), null)) });
            // The last farm's application is outside every refresh list, and it is left out of the
            // farm totals.
            host.Save<MussuranaPostgresDbContext>(
                new Farm { Id = Guid.NewGuid(), ApplicationId = host.AppA, WardId = host.Ward1.Id.ToString() },
                new Farm { Id = Guid.NewGuid(), ApplicationId = host.AppA, WardId = host.Ward1.Id.ToString() },
                new Farm { Id = Guid.NewGuid(), ApplicationId = host.AppB, WardId = host.Ward2.Id.ToString() },
                new Farm { Id = Guid.NewGuid(), ApplicationId = Guid.NewGuid() });
        }

        /// <summary>
        /// ToDictionary throws on a repeated Label|Type key, so each comparison through Sums also
        /// checks that GetAllAync returns one summed row per label and type.
        /// </summary>
        private static Dictionary<string, int> Sums(IEnumerable<ETLGenteralResponse> rows) => rows.ToDictionary(x => $"{x.Label}|{x.Type}", x => x.Value);

        [Fact]
        public async Task RefreshAsync_ReplacesTheFourTypes_WithCountsPerWardAndApplication()
        {
            using var host = new TestHost();
            Seed(host);
            // More farms of A in ward 1 than one default page of the farm service holds.
            host.Save<MussuranaPostgresDbContext>(Enumerable.Range(0, 20).Select(_ => new Farm { Id = Guid.NewGuid(), ApplicationId = host.AppA, WardId = host.Ward1.Id.ToString() }).ToArray());
            // Rows from before the refresh. B's stale total must vanish. The application-less
            // cooperative-member row is of a type the refresh does not build and must keep its 9.
            // The application-less group-enterprise 99 in ward 20101 must not reappear.
            host.Save<TraceabilityExtendDbConext>(
                new ETLGeneralEntity { Paramater1 = "stale", Values = 9, Type = "total-statistics", ApplicationId = host.AppB },
                new ETLGeneralEntity { Paramater1 = "kept", Values = 9, Type = "cooperative-member" },
                new ETLGeneralEntity { Paramater1 = "cũ", Values = 99, Type = "group-enterprise", WardCode = "20101" });
            var service = host.Get<IGeneralService>();

            var saved = (await service.RefreshAsync(new[] { host.AppA, host.AppB })).ToList();

            var totals = saved.Where(x => x.Type == "total-statistics").ToList();
            // The final 1 is the single farm-total row, which the third test shows is written even
            // with no applications.
            Assert.Equal(4 * 2 + 3 + 1, totals.Count);
            Assert.All(totals.Where(x => x.ApplicationId == host.AppA), x => Assert.Equal("20001", x.WardCode));
            Assert.Equal(1, totals.Single(x => x.ApplicationId == host.AppB && x.WardCode == "20002" && x.Paramater2 == "farming-area").Values);
            // 20 added plus 2 seeded farms of A, plus 1 of B, give 23; the unrelated application's
            // farm is not counted.
            Assert.Equal(23, totals.Single(x => x.Paramater2 == "farm-infomation").Values);
            var byWard = saved.Where(x => x.Type == "enterprise-type-by-districts").ToList();
            Assert.Equal(4 * 3, byWard.Count);
            Assert.Equal(22, byWard.Single(x => x.ApplicationId == host.AppA && x.Paramater2 == "Trang trại").Values);
            Assert.Equal(new[] { 1, 1 }, saved.Where(x => x.Type == "group-enterprise").OrderBy(x => x.WardCode).Select(x => x.Values));
            var status = saved.Where(x => x.Type == "operational-status").ToDictionary(x => $"{x.WardCode}|{x.Paramater2}", x => x.Values);
            // A's cooperative has no metadata and adds to neither status. So 20001 shows B's
            // cooperative founded this year as New, and 20002 shows B's dissolved one.
            Assert.Equal(new Dictionary<string, int> { ["20001|New"] = 1, ["20001|Dissolution"] = 0, ["20002|New"] = 0, ["20002|Dissolution"] = 1 }, status);

            var super = new RequestUser { IsSuperUser = true };
            // Three cooperatives: B's in 20001, B's in ward 2 and A's. The blank-ward partner
            // drops out, and the stale B total adds nothing.
            Assert.Equal(new Dictionary<string, int>
            {
                ["Tổng số hợp tác xã|cooperative-infomation"] = 3,
                ["Tổng số làng nghề|craft-village-information"] = 1,
                ["Số CS NNNT|craft-village-industry-base"] = 1,
                ["Số lượng vùng trồng|farming-area"] = 1,
                ["Tổng số trang trại|farm-infomation"] = 23
            }, Sums(await service.GetAllAync("total-statistics", super)));
            Assert.Equal(9, Assert.Single(await service.GetAllAync("cooperative-member", super)).Value);

            // Rows without an application are replaced too: a second refresh reads as one.
            await service.RefreshAsync(new[] { host.AppA, host.AppB });
            // Matching the first refresh's rows grouped by label shows nothing is doubled: both
            // the app-less stale row and the first refresh's own rows were replaced.
            foreach (var type in new[] { "group-enterprise", "operational-status" })
            {
                Assert.Equal(saved.Where(x => x.Type == type).GroupBy(x => $"{x.Paramater1}|{x.Paramater2}").ToDictionary(g => g.Key, g => g.Sum(x => x.Values)),
                    Sums(await service.GetAllAync(type, super)));
            }
        }

        [Fact]
        public async Task GetAllAync_LimitsAUserToTheWardsAmongItsRoles()
        {
            using var host = new TestHost();
            Seed(host);
            var service = host.Get<IGeneralService>();
            await service.RefreshAsync(new[] { host.AppA, host.AppB });

            // Roles that match a ward code limit the read to that ward, and admin matches none. No
            // farm total appears for this user.
            var ward2 = Sums(await service.GetAllAync("total-statistics", new RequestUser { ListRoles = new List<string> { "20002", "admin" } }));

            // Ward 2 holds B's cooperative named by Guid, the industry base and the farming area;
            // the craft village lies in ward 1, hence 0.
            Assert.Equal(new Dictionary<string, int>
            {
                ["Tổng số hợp tác xã|cooperative-infomation"] = 1,
                ["Tổng số làng nghề|craft-village-information"] = 0,
                ["Số CS NNNT|craft-village-industry-base"] = 1,
                ["Số lượng vùng trồng|farming-area"] = 1
            }, ward2);
            Assert.Equal(1, Sums(await service.GetAllAync("group-enterprise", new RequestUser { ListRoles = new List<string> { "20001" } }))["Trồng trọt|"]);
            // An unknown type yields nothing even for a super user, and roles that match no ward
            // give nothing rather than every ward.
            Assert.Empty(await service.GetAllAync("no-such-type", new RequestUser { IsSuperUser = true }));
            Assert.Empty(await service.GetAllAync("total-statistics", new RequestUser { ListRoles = new List<string> { "admin" } }));

            // A blank ward code covers the province: the rows carry each ward's code. Refreshing C
            // alone keeps the rows of A and B.
            var appC = Guid.NewGuid();
            host.Save<ApplicationMngDataContext>(new SystemApplication { Id = appC, ParentId = Root, MetadataObj = new ApplicationMetadata { ["fieldValues"] = " " } });
            host.Save<BaseServiceDbContext>(new ResPartnerEntity { Id = Guid.NewGuid(), Type = "cooperative-infomation", ApplicationId = appC, Ward = "20002" });
            var byWard = (await service.RefreshAsync(new[] { appC })).Where(x => x.Type == "enterprise-type-by-districts");
            Assert.Equal(new[] { "20001", "20002" }, byWard.Select(x => x.WardCode).Distinct().OrderBy(x => x));
            // B's cooperative in ward 2 plus C's new one.
            Assert.Equal(1 + 1, Sums(await service.GetAllAync("enterprise-type-by-districts", new RequestUser { ListRoles = new List<string> { "20002" } }))["Xã Hai|Hợp tác xã"]);
            var totals = Sums(await service.GetAllAync("total-statistics", new RequestUser { IsSuperUser = true }));
            // Refreshing C adds its cooperative to the three kept from A and B; the farm total
            // stays at A's two farms plus B's one.
            Assert.Equal(3 + 1, totals["Tổng số hợp tác xã|cooperative-infomation"]);
            Assert.Equal(3, totals["Tổng số trang trại|farm-infomation"]);
        }

        [Fact]
        public async Task RefreshAsync_WithoutApplicationsOrSourceRows_StoresOnlyTheFarmTotal()
        {
            using var host = new TestHost();

            var saved = await host.Get<IGeneralService>().RefreshAsync(Array.Empty<Guid>());

            // With no applications the refresh still writes exactly one row, the farm total,
            // valued 0.
            Assert.Equal("farm-infomation", Assert.Single(saved).Paramater2);
            Assert.Equal(0, saved.Single().Values);
        }
    }
}
