/*
 * Tests of the traceability ETL service. Seed spreads products, QR codes, productions, packaging
 * lots and works over applications A and B. RefreshAsync turns them into total, diary-month,
 * product-type and qr-month rows. GetAllAync reads those rows filtered by type, year and the
 * caller's wards or application. The second test also refreshes B alone to show that A's rows
 * survive.
 */
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.PIM.DB;
using GALREVAN.PIM.Entities;
using GALREVAN.ProductTraceability.Business;
using GALREVAN.ProductTraceability.Business.Models;
using GALREVAN.ProductTraceability.ExtendBusiness.ETLTraceability;
using GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability;
using GALREVAN.QRService.DB;
using GALREVAN.QRService.Entities;
using GALREVAN.SProduction.DB;
using GALREVAN.SProduction.Entities;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class TraceabilityTests
    {
        /// <summary>
        /// Root product types Rau and Quả; A: two Rau products, two active QR codes of March 2025 and an
        /// inactive one, one production, packaging lots of March 2025 and of no date, a work of December
        /// 2024. B: one Quả product, an active QR code of January 2026, two productions, a work of June 2025.
        /// </summary>
        private static void Seed(TestHost host)
        {
            // Both product types belong to Root, so every application gets a row for each type,
            // even with no products of it.
            Guid vegetable = Guid.NewGuid(), fruit = Guid.NewGuid();
            host.Save<BaseServiceDbContext>(
                new BaseCategoryEntity { Id = vegetable, Name = "Rau", Type = "product-type", ApplicationId = Root },
                new BaseCategoryEntity { Id = fruit, Name = "Quả", Type = "product-type", ApplicationId = Root });
            ProductTemplate Product(Guid app, Guid type, string kind = "product") =>
                new ProductTemplate { Id = Guid.NewGuid(), ApplicationId = app, Type = kind, MetadataContentObjs = Meta(("ProductType", type.ToString(), null)) };
            // B's material template is not a product and drops out of the counts.
            host.Save<PIMServiceDbContext>(Product(host.AppA, vegetable), Product(host.AppA, vegetable), Product(host.AppB, fruit), Product(host.AppB, fruit, "material"));
            QREntity Qr(Guid app, bool active, string date) => new QREntity { Id = Guid.NewGuid(), ApplicationId = app, IsActive = active, LastModifiedOnDate = DateTime.Parse(date) };
            // Only active codes count, so A's inactive code of the later month adds to neither the
            // activated total nor the QR months.
            host.Save<QRServiceDbContext>(Qr(host.AppA, true, "2025-03-10"), Qr(host.AppA, true, "2025-03-20"), Qr(host.AppA, false, "2025-04-01"), Qr(host.AppB, true, "2026-01-05"));
            host.Save<SProductionDbContext>(new Production { Id = Guid.NewGuid(), ApplicationId = host.AppA },
                new Production { Id = Guid.NewGuid(), ApplicationId = host.AppB }, new Production { Id = Guid.NewGuid(), ApplicationId = host.AppB });
            // Diary entries are packaging lots plus works. A has two lots and one work, giving 3,
            // though the undated lot gives no month row.
            host.Save<TraceabilityDataContext>(
                new PackagingLot { Id = Guid.NewGuid(), ApplicationId = host.AppA, PackagingDate = new DateTime(2025, 3, 1) },
                new PackagingLot { Id = Guid.NewGuid(), ApplicationId = host.AppA },
                new ExecutionWork { Id = Guid.NewGuid(), ApplicationId = host.AppA, ExecutionDate = new DateTime(2024, 12, 31) },
                new ExecutionWork { Id = Guid.NewGuid(), ApplicationId = host.AppB, ExecutionDate = new DateTime(2025, 6, 1) });
        }

        [Fact]
        public async Task RefreshAsync_BuildsTotalsDiaryMonthsProductTypesAndQrMonths()
        {
            using var host = new TestHost();
            Seed(host);

            var saved = (await host.Get<IETLTraceabilityService>().RefreshAsync(new[] { host.AppA, host.AppB })).ToList();

            // Keyed by ward code and label. A's rows carry 20001 and B's a blank code, and the
            // participating count of 2 carries no ward. Productions give the lot totals: 1 for A
            // and 2 for B.
            var totals = saved.Where(x => x.Type == "total-statistics").ToDictionary(x => $"{x.WardCode}|{x.Paramater1}", x => x.Values);
            Assert.Equal(new Dictionary<string, int>
            {
                ["|Số DN/ HTX tham gia"] = 2,
                ["20001|Tổng số sản phẩm"] = 2, ["20001|Tổng số tem đã kích hoạt"] = 2, ["20001|Tổng số nhật ký sản xuất"] = 3, ["20001|Tổng số lô sản xuất"] = 1,
                ["|Tổng số sản phẩm"] = 1, ["|Tổng số tem đã kích hoạt"] = 1, ["|Tổng số nhật ký sản xuất"] = 1, ["|Tổng số lô sản xuất"] = 2
            }, totals);
            var diary = saved.Where(x => x.Type == "diary-month").ToList();
            // Twelve month rows for each year in which an application has a dated diary entry: A's
            // two years and B's one make 36.
            Assert.Equal(36, diary.Count);
            Assert.Equal(new[] { "2024|Tháng 12", "2025|Tháng 3", "2025|Tháng 6" },
                diary.Where(x => x.Values > 0).Select(x => $"{x.Paramater2}|{x.Paramater1}").OrderBy(x => x));
            var types = saved.Where(x => x.Type == "product-type").Select(x => $"{x.ApplicationId == host.AppA}|{x.Paramater1}|{x.Values}");
            // Every application gets a row for each root type, with 0 when it has none of that
            // type.
            Assert.Equal(new[] { "False|Quả|1", "False|Rau|0", "True|Quả|0", "True|Rau|2" }, types.OrderBy(x => x));
            var qr = saved.Where(x => x.Type == "qr-month").ToList();
            // Two application-years with an active code, twelve months each, give 24.
            Assert.Equal(24, qr.Count);
            Assert.Equal(new[] { "2025|Tháng 3|2", "2026|Tháng 1|1" }, qr.Where(x => x.Values > 0).Select(x => $"{x.Paramater2}|{x.Paramater1}|{x.Values}").OrderBy(x => x));
        }

        [Fact]
        public async Task GetAllAync_FiltersByTypeAndYear_AndLimitsAUserToItsWardsOrElseItsApplication()
        {
            using var host = new TestHost();
            Seed(host);
            var service = host.Get<IETLTraceabilityService>();
            await service.RefreshAsync(new[] { host.AppA, host.AppB });
            // Reads one type and year and keeps only nonzero rows keyed by label, so zero-filled
            // months stay out of the comparisons.
            async Task<Dictionary<string, int>> Read(RequestUser actor, string type = "diary-month", string year = "2025") =>
                (await service.GetAllAync(new ETLTraceabilityQueryModel { Type = type, Year = year }, actor)).Where(x => x.Value > 0).ToDictionary(x => x.Label, x => x.Value);

            Assert.Equal(new Dictionary<string, int> { ["Tháng 3"] = 1, ["Tháng 6"] = 1 }, await Read(new RequestUser { IsSuperUser = true }));
            // Ward role 20001 limits the read to A. An application id with no ward-matching role
            // limits it to that application, and an unmatched admin role does not widen it.
            Assert.Equal(new Dictionary<string, int> { ["Tháng 3"] = 1 }, await Read(new RequestUser { ListRoles = new List<string> { "20001" } }));
            Assert.Equal(new Dictionary<string, int> { ["Tháng 6"] = 1 }, await Read(new RequestUser { ApplicationId = host.AppB }));
            Assert.Equal(new Dictionary<string, int> { ["Tháng 6"] = 1 }, await Read(new RequestUser { ApplicationId = host.AppB, ListRoles = new List<string> { "admin" } }));
            // Summed across both applications: lots 1 + 2, diary 3 + 1, products 2 + 1 and
            // activated codes 2 + 1, with the participating count at 2. A null year reads totals
            // without a year filter.
            var totals = new Dictionary<string, int> { ["Tổng số lô sản xuất"] = 3, ["Tổng số nhật ký sản xuất"] = 4, ["Tổng số sản phẩm"] = 3, ["Số DN/ HTX tham gia"] = 2, ["Tổng số tem đã kích hoạt"] = 3 };
            Assert.Equal(totals, await Read(new RequestUser { IsSuperUser = true }, "total-statistics", null));

            // Refreshing B alone keeps the rows of A.
            await service.RefreshAsync(new[] { host.AppB });
            // Unchanged sums after refreshing B alone show that A's rows were kept and B's were
            // replaced rather than added.
            Assert.Equal(totals, await Read(new RequestUser { IsSuperUser = true }, "total-statistics", null));
            Assert.Equal(new Dictionary<string, int> { ["Tháng 3"] = 1 }, await Read(new RequestUser { ListRoles = new List<string> { "20001" } }));
        }

        [Fact]
        public async Task RefreshAsync_WithoutSourceRows_WritesZeroTotalsAndNoMonthOrTypeRows()
        {
            using var host = new TestHost();

            var saved = (await host.Get<IETLTraceabilityService>().RefreshAsync(new[] { host.AppA })).ToList();

            // Month and type rows need source data, but the five total rows are written anyway;
            // their values sum to 2 with every source table empty.
            Assert.Equal(5, saved.Count);
            Assert.All(saved, x => Assert.Equal("total-statistics", x.Type));
            Assert.Equal(2, saved.Sum(x => x.Values));
            // No qr-month rows exist, so the read is empty.
            Assert.Empty(await host.Get<IETLTraceabilityService>().GetAllAync(new ETLTraceabilityQueryModel { Type = "qr-month" }, new RequestUser { IsSuperUser = true }));
        }
    }
}
