namespace UsbLogger.Utils
{
    /// <summary>
    /// MainWindow keeps one of these and calls nothing on it.
    /// </summary>
    public class USBWatcher
    {
    }
}
