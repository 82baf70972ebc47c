using System.Windows;

namespace GCQuad_Firmware_Upgrader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
