namespace GALREVAN.ProductTraceability.ExtendBusiness.Constants
{
    /// <summary>
    /// String keys that name the kind of traceability statistic; the same value selects which rows
    /// are read, deleted or rebuilt, so changing one orphans rows already stored under it.
    /// </summary>
    public class ETLTraceabilityConstants
    {
        /// <summary>
        /// Thông tin HTX
        /// </summary>
        public const string CooperativeInfo = "cooperative-infomation";
        /// <summary>
        /// Tổng thể
        /// </summary>
        public const string TotalStatistics = "total-statistics";
        /// <summary>
        /// Nhật ký
        /// </summary>
        public const string DiaryMonth = "diary-month";
        /// <summary>
        /// Thông tin sản phẩm
        /// </summary>
        public const string ProductInfo = "product-infomation";
        /// <summary>
        /// Thông tin loại sản phẩm
        /// </summary>
        public const string ProductType = "product-type";
        /// <summary>
        /// Mã truy xuất
        /// </summary>
        public const string QRMonth = "qr-month";
        /// <summary>
        /// Sản xuất
        /// </summary>
        public const string TypeProductTmpl = "product";
    }
}
