using System.Windows;

namespace SmartConverterPro
{
    public partial class App : Application
    {
    }
}
