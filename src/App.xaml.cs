using System.Windows;

namespace Mmo.Client;

public partial class App : Application
{
}
