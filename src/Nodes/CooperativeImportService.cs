/*
 * Imports nodes from an uploaded Excel workbook and serves the import template. ImportExcel stores
 * the upload under a per-application folder and turns the caller's app list into Guids. It then
 * has ReadExcelFile build one node per data row and saves each node in turn through the node
 * service. ReadExcelFile looks up cooperative data for each row's column A value and stores the
 * result as JSON metadata. DownloadTemplateExcel copies a fixed workbook into memory for the
 * caller.
 */
using Microsoft.AspNetCore.Hosting;
using NPOI.XSSF.UserModel;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Entities;
using GALREVAN.FileManagementService.Models;
using GALREVAN.ProductTraceability.ExtendBusiness.Cooperatives;
using GALREVAN.ProductTraceability.ExtendBusiness.Nodes.Model;
using System.Text.Json;
using static GALREVAN.Framework.BackgroundProcesses.ImportExport.ExcelFileHandler;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Nodes
{
    public class CooperativeImportService : ICooperativeImportService
    {
        private readonly INodeService _nodeService;
        private readonly IWebHostEnvironment _environment;
        private readonly ICooperativeService _cooperativeService;
        public CooperativeImportService(
            IWebHostEnvironment environment,
            INodeService nodeService,
            ICooperativeService cooperativeService
            )
        {
            _nodeService = nodeService;
            _environment = environment;
            _cooperativeService = cooperativeService;
        }

        public virtual async Task<List<NodeFullResponseModel>> ImportExcel(Guid applicationId, CooperativeServiceImportModel model, RequestUser actor)
        {
            var nodes = new List<NodeFullResponseModel>();
            // Uploads are stored in wwwroot/imports/{applicationId} under the content root, and
            // the folder is created on first use.
            var path = Path.Combine(_environment.ContentRootPath, "wwwroot", "imports", applicationId.ToString());
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }    
            string basePath = Path.GetFullPath(path);
            // GetFileName drops any directory part of the client's file name. The prefix check
            // below then rejects any result whose full path does not lie inside the upload folder.
            string filePath = Path.GetFullPath(Path.Combine(basePath, Path.GetFileName(model.File.FileName)));
            if (!filePath.StartsWith(Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid file name.");
            }
            // File.Create replaces any earlier upload with the same name in this folder.
            using (var stream = File.Create(filePath))
            {
                model.File.CopyTo(stream);
            }

            // Entries of ListApps that do not parse as Guids are dropped, so the cooperative
            // lookup only receives parsed ids.
            var applicationIds = actor.ListApps
                .Select(str => Guid.TryParse(str, out var guid) ? (Guid?)guid : null)
                .Where(guid => guid.HasValue)
                .Select(guid => guid.Value)
                .ToList();

            var nodeEntities = await ReadExcelFile(applicationIds,filePath, model.Type);
            // Nodes are saved one at a time in sheet order, and each save is awaited before the
            // next. A failing save ends the import with its exception.
            foreach (var node in nodeEntities)
            {
                var nodeResponse = await _nodeService.SaveAsync(applicationId, node, actor);
                nodes.Add(nodeResponse);
            } 

            return nodes;
        }
        public virtual async Task<List<NodeEntity>> ReadExcelFile(List<Guid> applicationIds, string filePath, string type)
        {
            var nodes = new List<NodeEntity>();
            using (ExcelFileHandler excelFile = new ExcelFileHandler(filePath, FileMode.Open))
            {
                excelFile.DefaultConfigureExcel();
                var worksheet = excelFile.GetWorksheet(0);

                var rowCount = worksheet.Rows.Length - 1;

                for (int i = 0; i < rowCount; i++)
                {
                    int lineNumber = 2 + i;

                    // Rows with an empty column A are skipped, because that value serves both as
                    // the report type and as the cooperative lookup argument.
                    if (string.IsNullOrEmpty(worksheet.Range[$"A{lineNumber}"].Value?.ToString()))
                    {
                        continue;
                    }

                    var node = new NodeEntity();
                    var metadataValues = new List<MetaField>();

                    // One cooperative query runs per data row, passing the caller's application
                    // ids and the column A value.
                    var data = await _cooperativeService.GetAllAsync(applicationIds,worksheet.Range[$"A{lineNumber}"].Value?.ToString());

                    // The serialized result is stored twice, under both
                    // ReportDataFiledAndSituation and ReportDataFiled.
                    var dataJson = JsonSerializer.Serialize(data);

                    node.Id = new Guid();
                    node.Code = worksheet.Range[$"B{lineNumber}"].Value?.ToString();
                    node.Name = worksheet.Range[$"C{lineNumber}"].Value?.ToString();
                    metadataValues.Add(new MetaField("ReportYear", worksheet.Range[$"C{lineNumber}"].Value?.ToString()));
                    metadataValues.Add(new MetaField("ReportMaker", worksheet.Range[$"D{lineNumber}"].Value?.ToString()));
                    metadataValues.Add(new MetaField("ReportDate", worksheet.Range[$"E{lineNumber}"].Value?.ToString()));
                    metadataValues.Add(new MetaField("Note", worksheet.Range[$"F{lineNumber}"].Value?.ToString()));
                    metadataValues.Add(new MetaField("ReportType", worksheet.Range[$"A{lineNumber}"].Value?.ToString()));
                    metadataValues.Add(new MetaField("ReportDataFiledAndSituation", dataJson));
                    metadataValues.Add(new MetaField("ReportDataFiled", dataJson));
                    node.MetadataObj = metadataValues;
                    // Every node read from one file gets the Type given in the import model.
                    node.Type = type;

                    nodes.Add(node);
                }
            }
            return nodes;
        }

        public virtual async Task<MemoryStream> DownloadTemplateExcel(Guid applicationId, RequestUser actor)
        {
            string source = _environment.WebRootPath;
            string template = "ExcelTemplate";

            // The template is read from the ExcelTemplate folder under the web root, and
            // FileMode.Open throws if the file is missing.
            using (FileStream templateDocument = new FileStream(Path.Combine(Path.Combine(source, template), "Template_import_BCTK.xlsx"), FileMode.Open))
            {
                templateDocument.Position = 0;

                MemoryStream stream = new MemoryStream();

                //Write the stream.
                XSSFWorkbook doc = new XSSFWorkbook(templateDocument, false);
                // Passing true (leaveOpen) keeps the memory stream open after writing so it can
                // still be returned, rewound to its start.
                doc.Write(stream, true);
                stream.Position = 0;
                doc.Close();
                // The caller owns the returned stream and must dispose it. The template file
                // stream closes when the using block ends.
                return stream;
            }
        }
    }
}
