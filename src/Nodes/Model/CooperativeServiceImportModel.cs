/*
 * Carries the uploaded workbook and the node type assigned to every imported node.
 */
using Microsoft.AspNetCore.Http;
using System;

namespace GALREVAN.ProductTraceability.ExtendBusiness.Nodes.Model
{
    public class CooperativeServiceImportModel
    {
        public IFormFile File { get; set; }
        public string Type { get; set; }
    }
}
