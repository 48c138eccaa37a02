using System.Windows;

namespace FenneNex
{
	/// <summary>
	/// App.xaml 的交互逻辑
	/// </summary>
	public partial class App : Application
	{
        
	    /// <summary>
	    /// Startup window comes from StartupUri in App.xaml.
	    /// </summary>
	    public App()
	    {
	    }
	}
}
