using System.Windows;

namespace VC_820_Test_WPF
{
    public partial class App : System.Windows.Application
    {
    }
}
