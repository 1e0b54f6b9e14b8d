namespace DeviceWork
{
    /// <summary>
    /// Текущий параметр: its names in the driver's terms, and the value read or to be written.
    /// </summary>
    public class ParamVal
    {
        public string NameP1 { get; set; }
        public string NameP2 { get; set; }
        public string NameP3 { get; set; }
        public string NameP4 { get; set; }
        public string NameP5 { get; set; }
        public ParametrValue val;
    }
}
