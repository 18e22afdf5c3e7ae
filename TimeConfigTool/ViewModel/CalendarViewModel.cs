/*
 * Backs the date dialog: the constructor seeds SelectedDate from a string, and the Ok and Cancel
 * commands write the result to the owning DialogCalendar and set its DialogResult. The owner's
 * ContentRendered event calls OnContentRendered, which greys out the system-menu entry the code
 * marks as Close. Owner must be the window this instance serves, because every command and the
 * rendered handler go through it.
 */
using Microsoft.Win32;
using Resource.Utility;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using TimeConfigTool.View;

namespace TimeConfigTool.ViewModel
{
    /// <summary>
    /// 日付選択用ビューモデルクラス
    /// </summary>
    class CalendarViewModel
    {
        /// <summary>
        /// Native calls used only by OnContentRendered to reach and change the window's system
        /// menu.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #region DelegateCommand

        #region NotACommand

        /// <summary>
        /// 無効コマンド
        /// </summary>
        private RelayCommand notACommand;

        /// <summary>
        /// 無効コマンド
        /// </summary>
        public ICommand NotACommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same instance.
                if (this.notACommand != null) { return this.notACommand; }
                return this.notACommand = new RelayCommand(null);
            }
        }

        #endregion

        #endregion

        #region Property

        /// <summary>
        /// 所属しているウィンドウのインスタンス
        /// </summary>
        public TimeConfigTool.View.DialogCalendar Owner { get; set; }

        /// <summary>
        /// 選択された日付
        /// </summary>
        private DateTime selectedDate;

        /// <summary>
        /// 選択された日付
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return this.selectedDate;
            }
            set
            {
                this.selectedDate = value;
                // Every set raises PropertyChanged, even when the value is unchanged.
                this.NotifyPropertyChanged("SelectedDate");
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CalendarViewModel(TimeConfigTool.View.DialogCalendar owner, string inDateTime)
        {
            this.Owner = owner;

            //日付設定
            DateTime date;
            // Any string that DateTime.TryParse accepts under the current culture is kept with its
            // time part; null, empty or unparsable input such as "abc" falls back to
            // DateTime.Today, which is midnight.
            if (DateTime.TryParse(inDateTime, out date))
            {
                this.SelectedDate = date;
            }
            else
            {
                this.SelectedDate = DateTime.Today;
            }
        }
        #endregion

        #region DelegateCommand

        #region OkCommand

        /// <summary>
        /// Okコマンド
        /// </summary>
        private RelayCommand ok;

        /// <summary>
        /// Okコマンド
        /// </summary>
        public ICommand Ok
        {
            get
            {
                if (this.ok != null) { return this.ok; }
                return this.ok = new RelayCommand(DoOk);
            }
        }

        #endregion

        #region CancelCommand

        /// <summary>
        /// Cancelコマンド
        /// </summary>
        private RelayCommand cancel;

        /// <summary>
        /// Cancelコマンド
        /// </summary>
        public ICommand Cancel
        {
            get
            {
                if (this.cancel != null) { return this.cancel; }
                return this.cancel = new RelayCommand(DoCancel);
            }
        }

        #endregion

        #endregion

        #region コマンド処理

        /// <summary>
        /// Okボタン押下
        /// </summary>
        private void DoOk()
        {
            //選択された日付を返却
            this.Owner.SelectedDate = this.SelectedDate;

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true; the date is copied first so the caller can read it afterwards.
            this.Owner.DialogResult = true;
        }

        /// <summary>
        /// Cancelボタン押下
        /// </summary>
        private void DoCancel()
        {
            // The owner's SelectedDate is left untouched, so callers must check the dialog result
            // before reading it.
            this.Owner.DialogResult = false;
        }

        #endregion

        /// <summary>
        /// 画面描画完了
        /// </summary>
        public void OnContentRendered(object sender, EventArgs e)
        {
            //システムメニューの閉じるを無効化
            IntPtr hMenu = GetSystemMenu(new WindowInteropHelper(this.Owner).Handle, false);
            // The window handle exists only once the window has a native source, which is why this
            // runs after rendering; a zero menu handle skips the change.
            if (hMenu != IntPtr.Zero)
            {
                EnableMenuItem(hMenu, 0xF060, 0x00000001);
            }
        }

        #region プロパティ変更通知

        /// <summary>
        /// プロパティの変更を通知する
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke skips the raise when nobody has subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
