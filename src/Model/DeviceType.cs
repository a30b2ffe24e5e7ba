namespace UsbLogger.Model
{
    /// <summary>
    /// The logger kinds that this program sets up.
    /// </summary>
    public enum DeviceType
    {
        TempU04
    }
}
