using System.Windows;

namespace STMasterBoxLabelPrint
{
    public partial class App : Application
    {
    }
}
