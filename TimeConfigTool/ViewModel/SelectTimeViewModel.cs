/*
 * Backs the time dialog. The constructor fills three lists of two-digit strings, hours 00 to 23
 * and minutes and seconds 00 to 59. It then picks the entries that match a parsed input time, or
 * the current time. A view can bind to these lists and to the three Selected properties. On OK the
 * three selections are joined into an "HH:mm:ss" string on the owning DialogTime and DialogResult
 * is set. After the window renders, OnContentRendered disables the system-menu entry the code
 * marks as Close.
 */
using Microsoft.Win32;
using Resource.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using TimeConfigTool.View;

namespace TimeConfigTool.ViewModel
{
    /// <summary>
    /// 時刻選択用ビューモデルクラス
    /// </summary>
    class SelectTimeViewModel
    {
        /// <summary>
        /// Native calls used only by OnContentRendered to reach and change the owner's system menu.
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
                // Created once on first read and reused on later reads.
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
        public TimeConfigTool.View.DialogTime Owner { get; set; }

        /// <summary>
        /// These backing fields hold the chosen two-digit strings; the constructor always sets all
        /// three, because every possible hour, minute and second has a matching list entry.
        /// </summary>
        private string selectedHour;

        private string selectedMinute;

        private string selectedSecond;

        /// <summary>
        /// 時、選択要素
        /// </summary>
        public string SelectedHour
        {
            get
            {
                return this.selectedHour;
            }
            set
            {
                // Null and unchanged values are ignored, so once a value is set the selection
                // never returns to null; no PropertyChanged is raised here.
                if (this.selectedHour != value && value != null)
                {
                    this.selectedHour = value;
                }
            }
        }

        /// <summary>
        /// 分、選択要素
        /// </summary>
        public string SelectedMinute
        {
            get
            {
                return this.selectedMinute;
            }
            set
            {
                if (this.selectedMinute != value && value != null)
                {
                    this.selectedMinute = value;
                }
            }
        }

        /// <summary>
        /// 秒、選択要素
        /// </summary>
        public string SelectedSecond
        {
            get
            {
                return this.selectedSecond;
            }
            set
            {
                if (this.selectedSecond != value && value != null)
                {
                    this.selectedSecond = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// 時の選択肢
        /// </summary>
        public ObservableCollection<string> Hour { get; } = new ObservableCollection<string>();

        /// <summary>
        /// 分の選択肢
        /// </summary>
        public ObservableCollection<string> Minute { get; } = new ObservableCollection<string>();

        /// <summary>
        /// 秒の選択肢
        /// </summary>
        public ObservableCollection<string> Second { get; } = new ObservableCollection<string>();

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SelectTimeViewModel(TimeConfigTool.View.DialogTime owner, string inDateTime)
        {
            this.Owner = owner;

            //時の選択肢
            foreach (int i in Enumerable.Range(0, 24))
            {
                // PadLeft makes one-digit numbers two characters wide, so 7 becomes "07"; the list
                // therefore holds "00" to "23".
                Hour.Add(i.ToString().PadLeft(2, '0'));
            }

            //分、秒の選択肢
            foreach (int i in Enumerable.Range(0, 60))
            {
                // Minutes and seconds share one loop because both run from 00 to 59.
                Minute.Add(i.ToString().PadLeft(2, '0'));
                Second.Add(i.ToString().PadLeft(2, '0'));
            }

            //時刻設定
            DateTime date;
            // A date-only string parses as midnight and selects 00:00:00; for "7:05:09" the hour 7
            // is padded to "07" and matched in Hour, and likewise "05" and "09".
            if (DateTime.TryParse(inDateTime, out date))
            {
                // The padded value must have the list's exact format; otherwise no entry matches,
                // and the setter drops the null result.
                SelectedHour = Hour?.FirstOrDefault(x => x == date.Hour.ToString().PadLeft(2, '0'));
                SelectedMinute = Minute?.FirstOrDefault(x => x == date.Minute.ToString().PadLeft(2, '0'));
                SelectedSecond = Second?.FirstOrDefault(x => x == date.Second.ToString().PadLeft(2, '0'));
            }
            else
            {
                // Null, empty or unparsable input falls back to the current time, read once so the
                // three parts come from the same instant.
                DateTime now = DateTime.Now;
                // These lookups use the same padding as the parsed branch, so the dialog opens on
                // the current hour, minute and second.
                SelectedHour = Hour?.FirstOrDefault(x => x == now.Hour.ToString().PadLeft(2, '0'));
                SelectedMinute = Minute?.FirstOrDefault(x => x == now.Minute.ToString().PadLeft(2, '0'));
                SelectedSecond = Second?.FirstOrDefault(x => x == now.Second.ToString().PadLeft(2, '0'));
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
            //選択された時刻を返却
            this.Owner.SelectedTime = $"{this.SelectedHour.PadLeft(2, '0')}:{this.SelectedMinute.PadLeft(2, '0')}:{this.SelectedSecond.PadLeft(2, '0')}";
            // The time string is stored before DialogResult is set, since setting it closes a
            // window shown with ShowDialog; with 07, 05 and 09 selected, the owner gets
            // "07:05:09".
            this.Owner.DialogResult = true;
        }

        /// <summary>
        /// Cancelボタン押下
        /// </summary>
        private void DoCancel()
        {
            // Cancel leaves SelectedTime unchanged, so the caller must check the dialog result
            // first.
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
            // The handle from WindowInteropHelper exists only once the window has a native source,
            // hence the call after rendering; a zero menu handle leaves the menu untouched.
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
            // Raises PropertyChanged only when a handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
