using System.Windows;

namespace CardProg3
{
    public partial class App : Application
    {
    }
}
