using System.Windows;

namespace WpfTransmissionLineMatrixCS
{
    public partial class App : Application
    {
    }
}
