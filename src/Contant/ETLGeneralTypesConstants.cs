namespace GALREVAN.ProductTraceability.ExtendBusiness.Contant
{
    /// <summary>
    /// String keys naming each general statistic type; stored rows carry these values, so renaming
    /// a key leaves existing rows unreachable. Several values repeat ones in
    /// ETLTraceabilityConstants and must stay equal there.
    /// </summary>
    public class ETLGeneralTypesConstants
    {
        /// <summary>
        /// Thông tin HTX
        /// </summary>
        public const string CooperativeInfo = "cooperative-infomation";
        /// <summary>
        /// Thông tin thành viên HTX
        /// </summary>
        public const string CooperativeMember = "cooperative-member";
        /// <summary>
        /// Thông tin nông trại
        /// </summary>
        public const string FarmInfo = "farm-infomation";
        /// <summary>
        /// Thông tin làng nghề
        /// </summary>
        public const string CraftVillageInfo = "craft-village-information";
        /// <summary>
        /// Thông tin hạ tầng làng nghề
        /// </summary>
        public const string CraftVillageBase = "craft-village-industry-base";
        /// <summary>
        /// Diện tích trồng trọt/chăn nuôi nông trại
        /// </summary>
        public const string FarmingArea = "farming-area";
        /// <summary>
        /// loại hình hoạt động nông trại
        /// </summary>
        public const string CategoriesActivity = "category-activity-field";
        /// <summary>
        /// Tổng thể(nông trại, hợp tác xã, làng nghề)
        /// </summary>
        public const string TotalStatistics = "total-statistics";
        /// <summary>
        /// Loại hình doanh nghiệp
        /// </summary>
        public const string EnterpriseTypeByDistricts = "enterprise-type-by-districts";
        /// <summary>
        /// Nhóm loại hình doanh nghiệp
        /// </summary>
        public const string GroupEnterprise = "group-enterprise";
        /// <summary>
        /// Trạng thái Hoạt động
        /// </summary>
        public const string OperationalStatus = "operational-status";
        /// <summary>
        /// Hợp tác xã
        /// </summary>
        public const string CooperativesUnion = "cooperatives-union";
    }
}
