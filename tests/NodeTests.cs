/*
 * Tests of the cooperative import and node statistics services. Upload builds an xlsx in memory
 * from the shipped template. ImportExcel stores it under the application's import folder and saves
 * a node per filled row. DownloadTemplateExcel returns the template, and
 * GetSatisfactionLevelReportAsync reads member-satisfaction nodes. Each test runs in its own
 * TestHost.
 */
using GALREVAN.FileManagementService.DB;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.ProductTraceability.ExtendBusiness.Nodes;
using GALREVAN.ProductTraceability.ExtendBusiness.Nodes.Model;
using GALREVAN.ProductTraceability.ExtendEntities.Model;
using Microsoft.AspNetCore.Http;
using NPOI.XSSF.UserModel;
using static ExtendBusiness.Tests.TestHost;

namespace ExtendBusiness.Tests
{
    public class NodeTests
    {
        /// <summary>
        /// Taken from the build output's wwwroot, the same folder TestHost uses as web root.
        /// </summary>
        private static readonly string Template = Path.Combine(AppContext.BaseDirectory, "wwwroot", "ExcelTemplate", "Template_import_BCTK.xlsx");

        /// <summary>
        /// The shipped template with rows 2 and 4 filled and row 3 blank.
        /// </summary>
        private static IFormFile Upload(string fileName)
        {
            using var template = File.OpenRead(Template);
            var workbook = new XSSFWorkbook(template);
            var sheet = workbook.GetSheetAt(0);
            // Data goes below the template's header, in sheet rows 1 to 3. The null middle entry
            // leaves a row that is created but has no cells, which the import must skip. The
            // columns are report type, code, year, maker, date and note.
            string[][] rows = { new[] { "cooperative-infomation", "BC01", "2025", "Lan", "2025-06-30", "first" }, null, new[] { "cooperatives-union", "BC02", "2026", "Minh", "2026-01-15", "" } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; rows[r] != null && c < rows[r].Length; c++)
                {
                    row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            var stream = new MemoryStream();
            // Passing true keeps the MemoryStream open after writing, so its position can be
            // rewound for the form file.
            workbook.Write(stream, true);
            stream.Position = 0;
            return new FormFile(stream, 0, stream.Length, "file", fileName);
        }

        [Fact]
        public async Task ImportExcel_StoresTheFileAndSavesANodePerFilledRowWithTheCooperativeTable()
        {
            using var host = new TestHost();
            CooperativeTests.Seed(host);
            // The entry that is not a Guid does not stop the import.
            var actor = new RequestUser { ListApps = new List<string> { host.AppA.ToString(), "not-a-guid" } };

            var saved = await host.Get<ICooperativeImportService>().ImportExcel(host.AppB, new CooperativeServiceImportModel { File = Upload("bao-cao.xlsx"), Type = "statistical-report" }, actor);

            // The upload lands under the host's temporary content folder, in
            // imports/<application>/ with its own file name.
            Assert.True(File.Exists(Path.Combine(host.Folder, "wwwroot", "imports", host.AppB.ToString(), "bao-cao.xlsx")));
            var nodes = host.Get<FileMngDataContext>().NodeEntities.Where(x => x.ApplicationId == host.AppB && x.Type == "statistical-report").ToList();
            var first = nodes.Single(x => x.Code == "BC01").MetadataObj.ToDictionary(x => x.FieldName, x => x.FieldValues);
            Assert.Equal(nodes.Select(x => x.Id).OrderBy(x => x), saved.Select(x => x.Id).OrderBy(x => x));
            // Only the two filled rows become nodes, and each node's name comes from the year
            // column.
            Assert.Equal(new[] { "BC01", "BC02" }, nodes.Select(x => x.Code).OrderBy(x => x));
            Assert.Equal("2025", nodes.Single(x => x.Code == "BC01").Name);
            Assert.Equal(("2025", "Lan", "2025-06-30", "first", "cooperative-infomation"), (first["ReportYear"], first["ReportMaker"], first["ReportDate"], first["Note"], first["ReportType"]));
            // ReportDataFiled holds JSON counted from the rows CooperativeTests.Seed stores, and
            // the situation field repeats the same text.
            Assert.Contains("\"trongtrot\":1", first["ReportDataFiled"]);
            Assert.Equal(first["ReportDataFiled"], first["ReportDataFiledAndSituation"]);
        }

        [Fact]
        public async Task ImportExcel_RefusesAFileNameOutsideTheApplicationFolder()
        {
            using var host = new TestHost();

            // A name of .. would resolve outside imports/<application>, so the call throws
            // ArgumentException before any node is written.
            await Assert.ThrowsAsync<ArgumentException>(() => host.Get<ICooperativeImportService>().ImportExcel(host.AppB, new CooperativeServiceImportModel { File = Upload(".."), Type = "statistical-report" }, new RequestUser()));

            Assert.Empty(host.Get<FileMngDataContext>().NodeEntities);
        }

        [Fact]
        public async Task DownloadTemplateExcel_ReturnsTheTemplateWithItsHeaderRow()
        {
            using var host = new TestHost();

            using var stream = await host.Get<ICooperativeImportService>().DownloadTemplateExcel(host.AppA, new RequestUser());

            var header = new XSSFWorkbook(stream).GetSheetAt(0).GetRow(0);
            // NPOI's LastCellNum is one past the last cell index, so 6 means six header cells,
            // matching the six columns Upload fills.
            Assert.Equal(6, header.LastCellNum);
            Assert.StartsWith("Loại báo cáo", header.GetCell(0).StringCellValue);
        }

        [Fact]
        public async Task GetSatisfactionLevelReportAsync_ListsNamedMembersOfTheRequestedCooperative()
        {
            using var host = new TestHost();
            Guid cooperative = Guid.NewGuid();
            NodeEntity Vote(Guid of, string member, string score) => new NodeEntity { Id = Guid.NewGuid(), Type = "member-satisfaction", ApplicationId = host.AppA,
                MetadataObj = Meta(("Cooperative", of.ToString(), null), ("MemberName", member, null), ("TotalScore", score, null)) };
            host.Save<FileMngDataContext>(Vote(cooperative, "Lan", "8"), Vote(cooperative, "Minh", "n/a"), Vote(cooperative, "", "5"), Vote(Guid.NewGuid(), "Hoa", "9"));
            var service = host.Get<ICooperativeNodeStatisticService>();

            var report = await service.GetSatisfactionLevelReportAsync(new[] { host.AppA }, new SatisfactionLevelReportRequestModel { CooperativeId = cooperative });

            // Only named members of the requested cooperative are listed. The unnamed vote and the
            // other cooperative's vote drop out, and the unparsable score n/a reads as 0.
            Assert.Equal(new[] { "Lan|8", "Minh|0" }, report.Select(x => $"{x.MemberName}|{x.Score}").OrderBy(x => x));
            Assert.Empty(await service.GetSatisfactionLevelReportAsync(new[] { host.AppB }, new SatisfactionLevelReportRequestModel { CooperativeId = cooperative }));
        }
    }
}
