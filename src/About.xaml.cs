using System.Reflection;
using System.Windows;
namespace UsbLogger
{
    /// <summary>
    /// Shows the program's name and version, read from its own assembly.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            var name = Assembly.GetExecutingAssembly().GetName();
            this.txtName.Text = name.Name;
            this.txtVersion.Text = name.Version.ToString();
        }
    }
}
