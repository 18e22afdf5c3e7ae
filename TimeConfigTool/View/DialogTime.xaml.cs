/*
 * Code-behind for a time dialog whose SelectTimeViewModel writes an "HH:mm:ss" string into
 * SelectedTime on OK.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using TimeConfigTool.ViewModel;

namespace TimeConfigTool.View
{
    /// <summary>
    /// Interaction logic for DialogTime.xaml
    /// </summary>
    public partial class DialogTime : Window
    {
        public DialogTime()
        {
            // DataContext must be a SelectTimeViewModel before the window renders, or the rendered
            // handler throws.
            InitializeComponent();
        }

        /// <summary>
        /// 選択された時刻
        /// </summary>
        public string SelectedTime { get; set; }

        /// <summary>
        /// 画面描画完了イベント
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            (DataContext as SelectTimeViewModel).OnContentRendered(sender, e);
        }

    }
}
