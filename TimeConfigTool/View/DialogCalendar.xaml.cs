/*
 * Code-behind for a date dialog: it hands the rendered event to its CalendarViewModel, holds the
 * date that view model writes back on OK, and releases mouse capture left on the calendar.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using TimeConfigTool.ViewModel;

namespace TimeConfigTool.View
{
    /// <summary>
    /// Interaction logic for DialogCalendar.xaml
    /// </summary>
    public partial class DialogCalendar : Window
    {
        public DialogCalendar()
        {
            InitializeComponent();
        }

        public DateTime SelectedDate { get; set; }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            (this.DataContext as CalendarViewModel).OnContentRendered(sender, e);
        }

        /// <summary>
        /// ウィンドウ外でマウスリリースされたときにマウスのキャプチャを解除
        /// </summary>
        private void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            //キャプチャ時の表示クリア
            if (Mouse.Captured is Calendar || Mouse.Captured is CalendarItem)
            {
                // While a Calendar keeps capture, the next click still goes to it; releasing it
                // lets that click reach the control under the pointer.
                Mouse.Capture(null);
            }
        }
    }
}
