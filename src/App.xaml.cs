using System.Windows;
namespace UsbLogger
{
    public partial class App : Application
    {
    }
}
