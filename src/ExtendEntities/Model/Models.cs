namespace GALREVAN.ProductTraceability.ExtendEntities.Model
{
    /// <summary>
    /// One cell of the cooperative table: a ward and an activity field with its value.
    /// </summary>
    public class CooperativeStatisticResponse
    {
        public string WardCode { get; set; }
        public string Label { get; set; }
        public int Value { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Wards or districts (codes or Ids) a cooperative statistic is limited to.
    /// </summary>
    public class CooperativeStatisticQueryModel
    {
        public List<string> Wards { get; set; }
        public List<string> Districts { get; set; }
    }

    /// <summary>
    /// Farms that declared their classification report, and those that have not yet.
    /// </summary>
    public class FarmStatisticsResponse
    {
        public List<FarmEconomic> EnteredDeclaration { get; set; }
        public List<FarmEconomic> EnteredNotYetDeclaration { get; set; }
    }

    /// <summary>
    /// A farm with its owner and, when declared, the report date.
    /// </summary>
    public class FarmEconomic
    {
        public string Name { get; set; }
        public string OwnerName { get; set; }
        public string Date { get; set; }
    }

    /// <summary>
    /// The cooperative whose member satisfaction is reported.
    /// </summary>
    public class SatisfactionLevelReportRequestModel
    {
        public Guid CooperativeId { get; set; }
    }

    /// <summary>
    /// A member's satisfaction score.
    /// </summary>
    public class SatisfactionLevelReportResponseModel
    {
        public string MemberName { get; set; }
        public int Score { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.ExtendEntities.Model.General
{
    /// <summary>
    /// A stored general statistic: Paramater1 is the label, Paramater2 the sub-type.
    /// </summary>
    public class ETLGeneralEntity
    {
        public Guid Id { get; set; }
        public string Paramater1 { get; set; }
        public string Paramater2 { get; set; }
        public int Values { get; set; }
        public string Type { get; set; }
        public Guid ApplicationId { get; set; }
        public string WardCode { get; set; }
    }

    /// <summary>
    /// A general statistic as served: label, value and sub-type.
    /// </summary>
    public class ETLGenteralResponse
    {
        public string Label { get; set; }
        public int Value { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Which general statistics to read: a type, and optionally wards and applications.
    /// </summary>
    public class ETLGeneralQueryModel
    {
        public string Type { get; set; }
        public List<string> WardCodes { get; set; }
        public List<Guid> ApplicationIds { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.ExtendEntities.Model.ETLTraceability
{
    /// <summary>
    /// A stored traceability statistic: Paramater1 is the label, Paramater2 the sub-type or year.
    /// </summary>
    public class ETLTraceabilityEntity
    {
        public Guid Id { get; set; }
        public string Paramater1 { get; set; }
        public string Paramater2 { get; set; }
        public int Values { get; set; }
        public string Type { get; set; }
        public Guid ApplicationId { get; set; }
        public string WardCode { get; set; }
    }

    /// <summary>
    /// A traceability statistic as served: label, value and sub-type or year.
    /// </summary>
    public class TraceabilityResponse
    {
        public string Label { get; set; }
        public int Value { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Which traceability statistics to read: a type, and optionally a year, wards and applications.
    /// </summary>
    public class ETLTraceabilityQueryModel
    {
        public string Type { get; set; }
        public string Year { get; set; }
        public List<string> WardCodes { get; set; }
        public List<Guid> ApplicationIds { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.ExtendEntities.Model.ETLCraftVillage
{
    /// <summary>
    /// Craft villages of one occupation and classification.
    /// </summary>
    public class ETLCraftVillageEntity : Framework.Entities.BaseEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Classify { get; set; }
        public int VillageCount { get; set; }
    }

    /// <summary>
    /// Which craft-village nodes to summarise: their type and classification.
    /// </summary>
    public class ETLCraftVillageQueryModel
    {
        public string Type { get; set; }
        public string Classify { get; set; }
    }
}

namespace GALREVAN.ProductTraceability.ExtendEntities.Model.ETLStatisticFarmWorker
{
    /// <summary>
    /// Number of farms of an application in one band of non-regular labourers.
    /// </summary>
    public class ETLStatisticFarmWorkerEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public int SystemWorkerDataCount { get; set; }
    }
}
