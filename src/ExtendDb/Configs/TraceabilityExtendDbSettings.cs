namespace GALREVAN.ProductTraceability.ExtendDb.Configs
{
    /// <summary>
    /// Settings of the extend database, bound from section "TraceabilityExtendDbSettings".
    /// </summary>
    public class TraceabilityExtendDbSettings
    {
        public string ConnectionString { get; set; }
    }
}
