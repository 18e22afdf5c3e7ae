/*
 * Serves the main window's time-setting screen: it reads a unit's hour, minute and second over a
 * chosen serial port and sends a date and time to it, either the PC clock or a date and time
 * picked in two dialogs. A communication command goes through ComStart, which records the request
 * byte, marks the view model busy and hands itself to SerialComm with the port name and message.
 * SerialComm reports back by setting ResData or ResultMsg and then Result, whose setter runs
 * OnResult to clear the busy flag and read the reply according to the recorded request. Both
 * communication commands share the CanCommunicate guard, so only one exchange runs at a time.
 */
using Resource.Utility;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using TimeConfigTool.View;

namespace TimeConfigTool.ViewModel
{
    /// <summary>
    /// メイン画面用ビューモデルクラス
    /// </summary>
    class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// ユニット時間取得の要求
        /// </summary>
        private const byte REQ_GET_TIME = 0x14;

        /// <summary>
        /// 時刻設定の要求
        /// </summary>
        private const byte REQ_SET_TIME = 0x19;

        /// <summary>
        /// シリアル通信。DispatcherTimer を持つため UI スレッドで作成する
        /// </summary>
        private readonly SerialComm serialComm;

        /// <summary>
        /// 送信中の要求 (REQ_GET_TIME / REQ_SET_TIME)
        /// </summary>
        private byte request;

        /// <summary>
        /// 通信中フラグ
        /// </summary>
        private bool isBusy;

        #region DelegateCommand

        #region GetUnitTimeCommand

        /// <summary>
        /// ユニット時間取得コマンド
        /// </summary>
        private RelayCommand getUnitTime;

        /// <summary>
        /// ユニット時間取得コマンド
        /// </summary>
        public ICommand GetUnitTime
        {
            get
            {
                if (this.getUnitTime != null) { return this.getUnitTime; }
                // Created once on first binding; shares CanCommunicate with SetTime, so both
                // buttons disable together while a request is outstanding or no port is selected.
                return this.getUnitTime = new RelayCommand(DoGetUnitTime, CanCommunicate);
            }
        }

        #endregion

        #region SetTimeCommand

        /// <summary>
        /// 時刻設定コマンド
        /// </summary>
        private RelayCommand setTime;

        /// <summary>
        /// 時刻設定コマンド
        /// </summary>
        public ICommand SetTime
        {
            get
            {
                if (this.setTime != null) { return this.setTime; }
                return this.setTime = new RelayCommand(DoSetTime, CanCommunicate);
            }
        }

        #endregion

        #region OpenCalendarCommand

        /// <summary>
        /// カレンダーを開くコマンド
        /// </summary>
        private RelayCommand openCalendar;

        /// <summary>
        /// カレンダーを開くコマンド
        /// </summary>
        public ICommand OpenCalendar
        {
            get
            {
                if (this.openCalendar != null) { return this.openCalendar; }
                // Has no guard, so the calendar stays usable during communication.
                return this.openCalendar = new RelayCommand(DoOpenCalendar);
            }
        }

        #endregion

        #region OpenSelectionTimeCommand

        /// <summary>
        /// 時刻選択を開くコマンド
        /// </summary>
        private RelayCommand openSelectionTime;

        /// <summary>
        /// 時刻選択を開くコマンド
        /// </summary>
        public ICommand OpenSelectionTime
        {
            get
            {
                if (this.openSelectionTime != null) { return this.openSelectionTime; }
                return this.openSelectionTime = new RelayCommand(DoOpenSelectionTime);
            }
        }

        #endregion

        #region EndCommand

        /// <summary>
        /// 終了コマンド
        /// </summary>
        private RelayCommand end;

        /// <summary>
        /// 終了コマンド
        /// </summary>
        public ICommand End
        {
            get
            {
                if (this.end != null) { return this.end; }
                return this.end = new RelayCommand(DoEnd);
            }
        }

        #endregion

        #endregion

        #region Property

        /// <summary>
        /// 所属しているウィンドウのインスタンス
        /// </summary>
        public MainWindow Owner { get; set; }

        /// <summary>
        /// COMポートの選択肢
        /// </summary>
        public string[] ComPorts { get; }

        /// <summary>
        /// 選択されたCOMポート
        /// </summary>
        private string selectedComPort;

        /// <summary>
        /// 選択されたCOMポート
        /// </summary>
        public string SelectedComPort
        {
            get
            {
                return this.selectedComPort;
            }
            set
            {
                this.selectedComPort = value;
                this.NotifyPropertyChanged();
                // A port change alters CanCommunicate's answer, so both communication commands
                // must re-query their state.
                this.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// ユニット時
        /// </summary>
        private string unitHour;

        /// <summary>
        /// ユニット時
        /// </summary>
        public string UnitHour
        {
            get
            {
                return this.unitHour;
            }
            set
            {
                this.unitHour = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ユニット分
        /// </summary>
        private string unitMinute;

        /// <summary>
        /// ユニット分
        /// </summary>
        public string UnitMinute
        {
            get
            {
                return this.unitMinute;
            }
            set
            {
                this.unitMinute = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ユニット秒
        /// </summary>
        private string unitSecond;

        /// <summary>
        /// ユニット秒
        /// </summary>
        public string UnitSecond
        {
            get
            {
                return this.unitSecond;
            }
            set
            {
                this.unitSecond = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// PC時刻設定を行うか (false: 任意の日時)
        /// </summary>
        private bool isPCTime = true;

        /// <summary>
        /// PC時刻設定を行うか (false: 任意の日時)
        /// </summary>
        public bool IsPCTime
        {
            get
            {
                return this.isPCTime;
            }
            set
            {
                this.isPCTime = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 任意の日付
        /// </summary>
        private string inputDate;

        /// <summary>
        /// 任意の日付
        /// </summary>
        public string InputDate
        {
            get
            {
                return this.inputDate;
            }
            set
            {
                this.inputDate = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 任意の時刻
        /// </summary>
        private string inputTime;

        /// <summary>
        /// 任意の時刻
        /// </summary>
        public string InputTime
        {
            get
            {
                return this.inputTime;
            }
            set
            {
                this.inputTime = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// 受信データ (SerialComm が成功時に設定。末尾は BCC)
        /// </summary>
        public byte[] ResData { get; set; }

        /// <summary>
        /// エラーメッセージ (SerialComm が失敗時に設定)
        /// </summary>
        public string ResultMsg { get; set; }

        /// <summary>
        /// 通信結果。SerialComm が最後に設定するので、ここで応答を処理する
        /// </summary>
        private bool result;

        /// <summary>
        /// 通信結果。SerialComm が最後に設定するので、ここで応答を処理する
        /// </summary>
        public bool Result
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
                // Each assignment, even of an unchanged value, reprocesses the reply, so ResData
                // or ResultMsg must already hold the current exchange's data when this is set.
                this.OnResult();
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainViewModel(MainWindow owner)
        {
            this.Owner = owner;
            this.serialComm = new SerialComm();

            //COMポートの選択肢
            this.ComPorts = this.serialComm.GetComPorts() ?? new string[0];
            // With no ports found this is null, which keeps both communication commands disabled.
            this.SelectedComPort = this.ComPorts.FirstOrDefault();
        }

        #endregion

        #region コマンド処理

        /// <summary>
        /// 通信可能か (通信中でなく、ポートが選択されている)
        /// </summary>
        private bool CanCommunicate()
        {
            // For example, not busy with "COM3" selected gives true; a null or empty selection
            // gives false whatever the busy state.
            return !this.isBusy && !string.IsNullOrEmpty(this.SelectedComPort);
        }

        /// <summary>
        /// ユニット時間取得ボタン押下
        /// </summary>
        private void DoGetUnitTime()
        {
            this.ComStart(new byte[] { REQ_GET_TIME });
        }

        /// <summary>
        /// 設定ボタン押下
        /// </summary>
        private void DoSetTime()
        {
            DateTime date;
            if (this.IsPCTime)
            {
                date = DateTime.Now;
            }
            else if (!DateTime.TryParse(this.InputDate + " " + this.InputTime, out date))
            {
                this.ShowMessage(Resource.Properties.Resources.Msg_InvalidSetData);
                return;
            }
            // 年は 2000 からの差を 1 バイトで送る
            if (date.Year < 2000 || date.Year > 2255)
            {
                this.ShowMessage(Resource.Properties.Resources.Msg_InvalidSetData);
                return;
            }
            // Builds a 7-byte message: request code, then year minus 2000, month, day, hour,
            // minute and second, one byte each. Each value fits a byte: the year bound above caps
            // the first at 255 and the others are calendar ranges.
            this.ComStart(new byte[] { REQ_SET_TIME, (byte)(date.Year - 2000), (byte)date.Month, (byte)date.Day,
                (byte)date.Hour, (byte)date.Minute, (byte)date.Second });
        }

        /// <summary>
        /// カレンダーを開くボタン押下
        /// </summary>
        private void DoOpenCalendar()
        {
            // Owner makes the dialog modal over the main window; the current InputDate is passed
            // to the dialog's view model.
            var dialog = new DialogCalendar { Owner = this.Owner };
            dialog.DataContext = new CalendarViewModel(dialog, this.InputDate);
            // Only a true result updates InputDate; cancelling or closing leaves the previous
            // text.
            if (dialog.ShowDialog() == true)
            {
                // The "/" in this format is the current culture's date separator, so the text
                // parses back in DoSetTime under the same culture.
                this.InputDate = dialog.SelectedDate.ToString("yyyy/MM/dd");
            }
        }

        /// <summary>
        /// 時刻選択を開くボタン押下
        /// </summary>
        private void DoOpenSelectionTime()
        {
            var dialog = new DialogTime { Owner = this.Owner };
            dialog.DataContext = new SelectTimeViewModel(dialog, this.InputTime);
            if (dialog.ShowDialog() == true)
            {
                // Same pattern as the calendar: only a confirmed dialog replaces InputTime.
                this.InputTime = dialog.SelectedTime;
            }
        }

        /// <summary>
        /// 終了ボタン押下 (OnClosing で確認する)
        /// </summary>
        private void DoEnd()
        {
            // Close raises the window's Closing event; OnClosing has that handler's signature and
            // can cancel it.
            this.Owner.Close();
        }

        #endregion

        /// <summary>
        /// 通信開始
        /// </summary>
        private void ComStart(byte[] msg)
        {
            // The first byte is the request code and is kept so OnResult can choose how to read
            // the reply; callers must pass a non-empty message.
            this.request = msg[0];
            // Busy is set and announced before sending, so the buttons are disabled before a
            // second request can start.
            this.isBusy = true;
            this.RaiseCanExecuteChanged();
            this.serialComm.ComStart(this, this.SelectedComPort, msg);
        }

        /// <summary>
        /// 通信結果の処理
        /// </summary>
        private void OnResult()
        {
            // Cleared before any check so the buttons come back even on the early-return error
            // paths below.
            this.isBusy = false;
            this.RaiseCanExecuteChanged();

            // On failure SerialComm supplies the text, so ResultMsg is shown as it stands.
            if (!this.Result)
            {
                this.ShowMessage(this.ResultMsg);
                return;
            }

            byte[] data = this.ResData;
            // Any request other than REQ_GET_TIME falls to the else branch and is read as a
            // set-time reply.
            if (this.request == REQ_GET_TIME)
            {
                // 応答 { 0x94, 時, 分, 秒 } + BCC
                if (data == null || data.Length != 5 || data[0] != 0x94 || data[1] >= 24 || data[2] >= 60 || data[3] >= 60)
                {
                    this.ShowMessage(Resource.Properties.Resources.Msg_InvalidGetData);
                    return;
                }
                this.UnitHour = data[1].ToString("00");
                this.UnitMinute = data[2].ToString("00");
                this.UnitSecond = data[3].ToString("00");
                this.ShowMessage(Resource.Properties.Resources.Msg_ProcessingCompletion);
            }
            else
            {
                // 応答 { 0x99, 状態 } + BCC、状態 0x00 で設定完了
                if (data != null && data.Length == 3 && data[0] == 0x99 && data[1] == 0x00)
                {
                    this.ShowMessage(Resource.Properties.Resources.Msg_SetupCompleted);
                }
                else
                {
                    this.ShowMessage(Resource.Properties.Resources.Msg_SetupFailed);
                }
            }
        }

        /// <summary>
        /// 通信コマンドの実行可否の変更を通知
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            // Null-conditional calls skip commands not yet created, as when the constructor sets
            // SelectedComPort before any binding has read them.
            this.getUnitTime?.RaiseCanExecuteChanged();
            this.setTime?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// メッセージ表示
        /// </summary>
        private void ShowMessage(string message)
        {
            // The owner window is the parent, so the message box is modal over it.
            MessageBox.Show(this.Owner, message, Resource.Properties.Resources.Title);
        }

        /// <summary>
        /// 画面終了時の確認。No なら終了を取り消す
        /// </summary>
        public void OnClosing(object sender, CancelEventArgs e)
        {
            // Only No cancels; Yes lets the window close.
            if (MessageBox.Show(this.Owner, Resource.Properties.Resources.CloseCheck, Resource.Properties.Resources.Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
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
            // CallerMemberName fills in the calling property's name, so setters call this without
            // arguments.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
