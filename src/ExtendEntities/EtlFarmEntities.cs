using GALREVAN.Framework.Entities;

namespace GALREVAN.ProductTraceability.ExtendEntities
{
    /// <summary>
    /// Number of farms of an application in one activity-field category.
    /// </summary>
    public class EtlFarmFieldEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public Guid FieldId { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
    }

    /// <summary>
    /// Number and whole-number percentage of an application's farms in one state (active or not).
    /// </summary>
    public class EtlFarmStateEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Total { get; set; }
        public double Percentage { get; set; }
    }

    /// <summary>
    /// Farms of one ward, counted per activity-field category code.
    /// </summary>
    public class EtlFarmDistrictFieldEntity : BaseEntity
    {
        public Guid Id { get; set; }
        public string WardId { get; set; }
        public string WardName { get; set; }
        public Dictionary<string, object> ActivityFields { get; set; }
    }
}
