/*
 * Code-behind for the main window: it gives MainViewModel the window itself as context, passes the
 * Closing event to the view model's OnClosing, and adds the assembly version to the title.
 */
using System;
using System.Reflection;
using System.Windows;

namespace TimeConfigTool.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            
            this.DataContext = new ViewModel.MainViewModel(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           ((ViewModel.MainViewModel)this.DataContext).OnClosing(sender, e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Version ver = Assembly.GetEntryAssembly().GetName().Version;
            // Only the major, minor and build parts are shown. The revision is left out.
            this.Title += String.Format(" (ver {0}.{1}.{2})", ver.Major, ver.Minor, ver.Build);
        }
    }
}
