namespace UsbLogger.Model
{
    /// <summary>
    /// The logger that a configuration belongs to.
    /// </summary>
    public class Device
    {
        public string ID { get; set; }
        public DeviceType DType { get; set; }
        public string Hardware { get; set; }
        public int FirmwareVersion { get; set; }
    }
}
