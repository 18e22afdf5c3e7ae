/*
 * Runs one request and reply exchange with a device over a serial port, using ASCII control bytes
 * (ENQ, ACK, NAK, EOT) and text frames wrapped in DLE STX … DLE ETX with an XOR check byte. The
 * tool first acts as master: it sends ENQ, waits for ACK, sends the framed request and then EOT.
 * It then acts as slave: it answers the device's ENQ, takes its framed reply and waits for the
 * closing EOT. ComStart opens the port on a worker task and polls shared volatile flags.
 * DataReceived, run from the port's receive event, and the retry timer's Tick advance Mode and
 * State while holding commLock, and the outcome goes back to MainViewModel on the UI thread.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;

using TimeConfigTool.ViewModel;

// These statements are needed to use .NET serial port class
namespace TimeConfigTool
{
    /// <summary>
    /// ComStart resets every per-run field, but the port reference is static, so only one exchange
    /// should run at a time.
    /// </summary>
    class SerialComm
    {
        //通信モード
        enum CommMode
        {
            Master_ENQ,         //ENQ送信モード
            /// <summary>
            /// Entered after an ENQ retry sends EOT; the next retry tick in this mode sends a fresh
            /// ENQ.
            /// </summary>
            Master_ENQ_WAIT,    //ENQ送信待機モード
            Master_Text,        //テキスト送信モード
            Slave_ENQ,          //ENQ受信モード
            Slave_Text,         //テキスト受信モード
            Slave_EOT,          //EOT受信モード
        };
        //受信状態
        enum CommState
        {
            /// <summary>
            /// Outside a frame: looking for DLE STX, or for EOT to end or restart the slave phase.
            /// </summary>
            STX,
            /// <summary>
            /// Inside a frame: collecting unescaped data bytes until DLE ETX.
            /// </summary>
            ETX,
            /// <summary>
            /// The next byte is the check byte that follows DLE ETX.
            /// </summary>
            BCC,
            /// <summary>
            /// The frame is complete; it is verified after the byte loop in DataReceived.
            /// </summary>
            END,
        }
        /// <summary>
        /// Mode and State are read and written from the DataReceived thread and from the
        /// dispatcher timer thread, each holding commLock.
        /// </summary>
        private CommMode Mode = CommMode.Master_ENQ;
        //受信処理とリトライタイマー処理の排他用
        private readonly object commLock = new object();

        //T1待ち(ENQシーケンス)
        private const int TIMEOUT_TA2 = 500;
        //T1待ち(電文シーケンス)
        private const int TIMEOUT_TA3 = 500;
        //ターンアラウンド待ち
        private const int TIMEOUT_TR = 500;
        //T2待ち(電文受信時) タイムアウト=5秒と言われているが、無線機経由なら数分かかる場合あり
        private const int TIMEOUT_TB3 = 500;
        //T3待ち(電文受信時) タイムアウト=3秒と言われているが、無線機経由なら数分かかる場合あり
        private const int TIMEOUT_TC3 = 1000;

        //ENQシーケンスリトライ回数
        private const int RETRY_N1 = 3;
        //電文シーケンスリトライ回数
        private const int RETRY_N2 = 3;

        //COM受信完了待ち
        private const int TIMEOUT_A1 = 10000;
        //COMタイムアウト
        private const int TIMEOUT_COM = 10000;
        //状態
        private CommState State = CommState.STX;
        //プロトコルリトライカウンタ
        private volatile int RetryCount = 0;
        //送受信完了フラグ
        private volatile bool IsConnect = false;
        //送受信エラーフラグ
        private volatile bool IsError = false;
        //送受信終了フラグ
        private volatile bool IsEnd = false;
        /// <summary>
        /// Set when the last byte seen was an unpaired DLE (0x10). It persists across DataReceived
        /// calls, so an escape split between two reads is still decoded.
        /// </summary>
        private volatile bool IsDLE = false;

        /// <summary>
        /// Static, so all instances share it. Every method treats null or closed as "no port" and
        /// stops early.
        /// </summary>
        private static SerialPort serialPort = null;
        /// <summary>
        /// The device's accepted reply frame. Whether it is non-null decides if a received EOT ends
        /// the exchange.
        /// </summary>
        private byte[] outTextData = null;
        /// <summary>
        /// Unframed request payload, framed again on each send, NAK resend or retry.
        /// </summary>
        private byte[] inTextData = null;
        /// <summary>
        /// Unescaped bytes of the frame being received, followed by its check byte.
        /// </summary>
        private List<byte> receivedCache = new List<byte>();
        private List<byte> receivedData = new List<byte>();
        private List<byte> BackupReceived = new List<byte>();

        /// <summary>
        /// Overall limit on the slave phase. It is started when the EOT after the request is sent
        /// and stopped only when the exchange ends.
        /// </summary>
        DispatcherTimer commTimer;
        /// <summary>
        /// Per-step response timer. Each send step sets its Interval, and its Tick either retries
        /// or fails.
        /// </summary>
        DispatcherTimer reqTimer;
        // エラーメッセージ
        private string ErrText;

        public SerialComm()
        {
            InitTimer();
        }

        /// <summary>
        /// 通信開始処理
        /// </summary>
        /// <param name="owner">オーナー</param>
        /// <param name="comPort">通信ポート</param>
        /// <param name="msg">送信メッセージ</param>
        public void ComStart(MainViewModel owner, string comPort, byte[] msg)
        {
            // 変数の初期化
            IsEnd = false;
            inTextData = msg;
            IsError = false;
            IsConnect = false;
            IsDLE = false;
            RetryCount = 0;
            Mode = CommMode.Master_ENQ;
            State = CommState.STX;
            // The default message, kept when a failure sets IsError without its own text, such as
            // exceeding the retry limit or finding the port closed in DataWrite.
            ErrText = Resource.Properties.Resources.Msg_ProcessingFailed;

            // ASyncでCOMの送受信を別スレッドで処理する
            Task.Run(() =>
            {
                // Port creation, open and wait share one try, so each failure maps to its own
                // message below.
                try
                {
                    // ポートの初期化
                    serialPort = new SerialPort(comPort, 9600, Parity.Even, 8, StopBits.One);
                    // 通信タイムアウトを500msに設定
                    serialPort.ReadTimeout = TIMEOUT_TA2;
                    serialPort.WriteTimeout = TIMEOUT_TA2;
                    // The handler is attached to the new port object made for this run.
                    serialPort.DataReceived += new SerialDataReceivedEventHandler(
                        (sender, e) =>
                        {
                            // The lock keeps a receive step from interleaving with a retry tick
                            // that reads and changes the same Mode, State and counters.
                            lock (this.commLock)
                            {
                                DataReceived();
                            }
                        });
                    // Open can throw any of the exceptions caught below. Until it succeeds, no ENQ
                    // is sent and no timer is started.
                    serialPort?.Open();
                    // 要求送信
                    ctlCommWrite(IsConnect);

                    // 処理が終わるまで待機
                    while (!IsError && !IsEnd)
                    {
                        // The worker only waits here. The receive event and the timers do all
                        // protocol work and end the loop by setting IsError or IsEnd.
                        System.Threading.Thread.Sleep(10);
                    }

                    // 終了処理
                    if (serialPort != null)
                    {
                        // On the normal path the port is closed before results are handed over, so
                        // no late receive event can change outTextData.
                        if (serialPort.IsOpen)
                        {
                            serialPort.Close();
                        }
                        serialPort = null;
                    }

                    // Invoke is synchronous, so ResData gets the reply array before outTextData is
                    // cleared further down.
                    Application.Current.Dispatcher.Invoke(
                        () =>
                        {
                            if (!IsError)
                            {
                                // 受信データを戻す
                                owner.ResData = outTextData;
                            }
                        });
                }
                // ポートが開けないとき
                catch (ArgumentException)
                {
                    // エラーメッセージ
                    ErrText = Resource.Properties.Resources.Err_PortNotSupport;
                    IsError = true;
                }
                // ポートが開けないとき
                catch (InvalidOperationException)
                {
                    // エラーメッセージ
                    ErrText = Resource.Properties.Resources.Err_AlreadyOpen;
                    IsError = true;
                }
                // ポートの属性が読み書きを許可しない
                catch (UnauthorizedAccessException)
                {
                    // エラーメッセージ
                    ErrText = Resource.Properties.Resources.Err_AccessDenied;
                    IsError = true;
                }
                // ポートが存在しない
                catch (IOException)
                {
                    // エラーメッセージ
                    ErrText = Resource.Properties.Resources.Err_PortInvalid;
                    IsError = true;
                }
                // その他のエラー
                catch (Exception)
                {
                    // エラーメッセージ
                    ErrText = Resource.Properties.Resources.Msg_ProcessingFailed;
                    IsError = true;
                }
                // 終了処理
                if (serialPort != null)
                {
                    // Covers the exception paths, which skip the close above. On the normal path
                    // serialPort is already null.
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }
                    serialPort = null;
                }

                // Clears the reply so the next run starts with no stored frame and EOT cannot end
                // it early.
                outTextData = null;
                // タイマーが有効な場合
                if (reqTimer.IsEnabled)
                {
                    // Stops any pending retry or overall timeout left from the finished run.
                    reqTimer.Stop();
                }
                if (commTimer.IsEnabled)
                {
                    commTimer.Stop();
                }

                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        if (IsError)
                        {
                            owner.ResultMsg = ErrText;
                        }
                        // Result follows IsEnd, which is true only when the final EOT arrived
                        // after a reply was stored.
                        owner.Result = IsEnd;
                    });
            });
        }

        /// <summary>
        /// データ受信処理
        /// </summary>
        public void DataReceived()
        {
            try
            {
                if (serialPort?.IsOpen != true)
                {
                    // The port closes and is set to null on another thread, so a late event can
                    // arrive after that and is ignored here.
                    return;
                }
                // 受信バイト数
                int count = serialPort.BytesToRead;
                // An earlier event may already have read these bytes, so an empty event is
                // ignored like a late one.
                if (count == 0)
                {
                    return;
                }
                // 受信バッファ
                byte[] inputData = new byte[count];

                // データを受信する
                serialPort.Read(inputData, 0, count);

                // The handshake modes look only at the first byte of each read. Slave_Text walks
                // every byte.
                switch (Mode)
                {
                    // An ACK to our ENQ means the device is ready, so the request frame is sent
                    // with a fresh retry count.
                    case CommMode.Master_ENQ:
                        // 受信データがACKの場合
                        if (inputData[0] == 0x06)
                        {
                            // テキスト送信モードへ遷移する
                            Mode = CommMode.Master_Text;
                            RetryCount = 0;
                            // 送信データ送信
                            DataWrite(inTextData);
                        }
                        break;
                    // ctlCommWrite runs while Mode is still Master_Text, and IsConnect is still
                    // true from the ENQ, so it sends EOT and starts commTimer. Only then does Mode
                    // become Slave_ENQ. Reversing the order would send ACK instead of EOT.
                    case CommMode.Master_Text:
                        // 受信データがACKの場合
                        if (inputData[0] == 0x06)
                        {
                            ctlCommWrite(IsConnect);
                            RetryCount = 0;
                            Mode = CommMode.Slave_ENQ;
                        }
                        // 受信データがNAKの場合
                        else if (inputData[0] == 0x15)
                        {
                            // A NAK resends the same frame, and each one counts toward the limit
                            // the retry tick checks.
                            RetryCount++;
                            DataWrite(inTextData);
                        }
                        break;
                    case CommMode.Slave_ENQ:
                        // 受信データがENQの場合
                        if (inputData[0] == 0x05)
                        {
                            // The ACK is sent while Mode is still Slave_ENQ, which selects the
                            // 0x06 reply in ctlCommWrite.
                            ctlCommWrite(inputData[0]==0x05);
                            Mode = CommMode.Slave_Text;
                        }
                        break;
                    case CommMode.Slave_Text:
                        // State persists between events, so a frame may arrive over several reads.
                        foreach (var data in inputData)
                        {
                            switch (State)
                            {
                                case CommState.STX:
                                    // 受信データがSTXの場合
                                    if (IsDLE && data == 0x02)
                                    {
                                        // DLE STX starts a frame, clears any earlier partial data
                                        // and restarts the 1 s body timeout.
                                        BeginReceive();
                                        IsDLE = false;
                                    }
                                    else if(data == 0x04)
                                    {
                                        // EOT after a stored reply ends the run. Without one, Mode
                                        // returns to Slave_ENQ to await another ENQ, and continue
                                        // moves on to the next byte.
                                        if (outTextData != null)
                                        {
                                            IsEnd = true;
                                            if (commTimer.IsEnabled)
                                            {
                                                commTimer.Stop();
                                            }
                                        }
                                        else {
                                            Mode = CommMode.Slave_ENQ;
                                            continue;
                                        }
                                    }
                                    else if(data == 0x10)
                                    {
                                        // A lone DLE is only remembered. The byte after it decides
                                        // its meaning.
                                        IsDLE = true;
                                    }
                                    else
                                    {
                                        IsDLE = false;
                                    }
                                    break;
                                case CommState.ETX:
                                    // DLE STX in the middle of a frame drops what was collected
                                    // and starts over.
                                    if (IsDLE && data == 0x02)
                                    {
                                        BeginReceive();
                                        IsDLE = false;
                                    }
                                    else if (IsDLE && data == 0x03)
                                    {
                                        EndReceive();
                                        IsDLE = false;
                                    }
                                    else if(IsDLE && data == 0x10)
                                    {
                                        // A doubled DLE in the body stands for one literal 0x10
                                        // data byte.
                                        receivedCache.Add(data);
                                        IsDLE = false;
                                    }
                                    else if (data == 0x10)
                                    {
                                        IsDLE = true;
                                    }
                                    else
                                    {
                                        receivedCache.Add(data);
                                        IsDLE = false;
                                    }
                                    break;
                                // 受信データがBCCの場合
                                case CommState.BCC:
                                    // The check byte is kept in the cache so that the XOR over the
                                    // whole cache comes out zero for a good frame.
                                    receivedCache.Add(data);
                                    State = CommState.END;
                                    continue; //どれだけ次のデータがあろうと、BCCの次はない
                                default:
                                    break;
                            }
                        }
                        break;
                    case CommMode.Slave_EOT:
                        break;
                    default:
                        break;
                }

                // テキスト受信モードの場合
                if (Mode == CommMode.Slave_Text && State == CommState.END)
                {
                    State = CommState.STX;
                    // The sender's check byte is 3 XOR data, so the seeded XOR over data plus
                    // check byte is 0. For example, data 94 01 with check byte 96 gives
                    // 03^94^01^96 = 00.
                    bool result=CalcBCC(receivedCache.ToArray()) == 0;
                    // BCCが成功ならACK
                    if (result)
                    {
                            ctlCommWrite(result);
                            // Only frames whose first byte is 0x94 or 0x99 are kept as the reply,
                            // and the stored array still ends with the check byte. Other valid
                            // frames are acknowledged but not kept.
                            if (receivedCache[0] == 0x94 || receivedCache[0] == 0x99) {
                                outTextData = receivedCache.ToArray();
                            }
                    }
                    else
                    {
                        // NAK. State is already back at STX, so a resent frame is decoded from
                        // scratch.
                        ctlCommWrite(result);
                    }
                }
            }
            // ポートが開けないとき
            catch (InvalidOperationException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_PortNotOpen;
                IsError = true;
            }
            // タイムアウト
            catch (TimeoutException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_Timeout;
                IsError = true;
            }
            // その他のエラー
            catch (Exception)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_ReceiveProcessingFailed;
                IsError = true;
            }
        }

        /// <summary>
        /// データ送信処理
        /// </summary>
        /// <param name="msg"></param>
        public void DataWrite(byte[] msg)
        {
            // Example: payload 10 41 is sent as 10 02 10 10 41 10 03 52. The DLE is doubled, and
            // the check byte is 03^10^41 over the unescaped payload.
            List<byte> text = new List<byte>();
            text.Add(0x10);
            text.Add(0x02);
            foreach (byte n in msg)
            {
                if (n == 0x10)
                {
                    text.Add(0x10);
                }
                text.Add(n);
            }
            text.Add(0x10);
            text.Add(0x03);
            text.Add(CalcBCC(msg));

            try
            {
                // A closed port only sets IsError, leaving the message that was current.
                if (serialPort?.IsOpen != true)
                {
                    IsError = true;
                    return;
                }
                // データ送信
                serialPort.Write(text.ToArray(), 0, text.Count);

                // The timer keeps whatever Interval the previous step set. After the ENQ step that
                // is TIMEOUT_TA2.
                if (!reqTimer.IsEnabled)
                {
                    reqTimer.Start();
                }
            }
            // ポートが開けないとき
            catch (InvalidOperationException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_PortNotOpen;
                IsError = true;
            }
            // タイムアウト
            catch (TimeoutException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_Timeout;
                IsError = true;
            }
            // その他のエラー
            catch (Exception)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_SendProcessingFailed;
                IsError = true;
            }
        }

        /// <summary>
        /// データ送信処理
        /// </summary>
        public void ctlCommWrite(bool flg)
        {
            try
            {
                if (serialPort?.IsOpen != true)
                {
                    IsError = true;
                    return;
                }
                // This single byte is written unchanged when no branch below replaces it, for
                // example in Master_Text with flg false.
                byte[] data = { 0xff };
                switch (Mode)
                {
                    case CommMode.Master_ENQ:
                    case CommMode.Master_ENQ_WAIT:
                        // flg true comes from a retry tick after ENQ went unanswered: send EOT,
                        // wait TIMEOUT_TR in Master_ENQ_WAIT, then the next tick passes IsConnect
                        // (now false) and sends ENQ again.
                        if(flg){
                            data = new byte[] { 0x04 };
                            IsConnect = false;
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TR);
                            Mode = CommMode.Master_ENQ_WAIT;
                        }
                        else {
                            // IsConnect is set true here so that the next retry tick in Master_ENQ
                            // takes the EOT branch above.
                            data = new byte[] { 0x05 };
                            IsConnect = true;
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TA2);
                            Mode = CommMode.Master_ENQ;
                        }
                        break;
                    case CommMode.Master_Text:
                        // EOT closes the master phase. From here the slave phase must finish
                        // within TIMEOUT_COM, or commTimer reports a timeout.
                        if (flg) {
                        data = new byte[] { 0x04 };
                            IsConnect = false;
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_COM);
                            commTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_COM);
                            commTimer.Start();
                        }
                        break;
                    case CommMode.Slave_ENQ:
                        // Slave_ENQ and Slave_Text reply the same way: ACK or NAK, then up to
                        // TIMEOUT_TC3 for the device's next step.
                        if (flg) {
                            data = new byte[] { 0x06 };
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TC3);
                        }
                        else {
                            data = new byte[] { 0x15 };
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TC3);
                        }
                        break;
                    case CommMode.Slave_Text:
                        if (flg) {
                            data = new byte[] { 0x06 };
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TC3);
                        }
                        else {
                            data = new byte[] { 0x15 };
                            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TC3);
                        }
                        break;
                    default:
                        break;
                }
                // The Write can throw TimeoutException after WriteTimeout (TIMEOUT_TA2), which is
                // caught below.
                serialPort.Write(data, 0, data.Length);
                if (!reqTimer.IsEnabled)
                {
                    reqTimer.Start();
                }
            }
            // ポートが開けないとき
            catch (InvalidOperationException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_PortNotOpen;
                IsError = true;
            }
            // タイムアウト
            catch (TimeoutException)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_Timeout;
                IsError = true;
            }
            // その他のエラー
            catch (Exception)
            {
                // エラーメッセージ
                ErrText = Resource.Properties.Resources.Err_SendProcessingFailed;
                IsError = true;
            }
        }

        /// <summary>
        /// BCC計算処理
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public byte CalcBCC(byte[] msg)
        {
            // The seed 3 gives the same result as XOR-ing the ETX byte 0x03 into the data.
            byte result = 3;
            // For null or empty input the result is just the seed, 3.
            if (msg != null && msg.Length != 0)
            {
                foreach (byte c in msg)
                {
                    result ^= c;
                }
            }
            return result;
        }

        /// <summary>
        ///  ポート名を配列で取得
        /// </summary>
        /// <returns></returns>
        public string[] GetComPorts()
        {
            try
            {
                return SerialPort.GetPortNames();
            }
            catch (Exception e)
            {
                // The exception message is shown here and null is returned, so callers must handle
                // null rather than an empty array.
                MessageBox.Show(e.Message);
                return null;
            }
        }
        /// <summary>
        /// STXを受信したとき
        /// </summary>
        private void BeginReceive()
        {
            // The timer is stopped before its Interval is changed and then restarted, so the frame
            // body gets a full TIMEOUT_TC3 from DLE STX.
            if (reqTimer.IsEnabled)
            {
                reqTimer.Stop();
            }
            receivedCache.Clear();
            reqTimer.Interval = TimeSpan.FromMilliseconds(TIMEOUT_TC3);
            reqTimer.Start();
            // From here, bytes are collected until DLE ETX.
            State = CommState.ETX;
        }
        /// <summary>
        /// ETXを受信したとき
        /// </summary>
        private void EndReceive()
        {
            if (reqTimer.IsEnabled)
            {
                // The body is complete, so no timeout applies while the single check byte is read.
                reqTimer.Stop();
            }
            State = CommState.BCC;
        }

        /// <summary>
        /// タイマー初期化
        /// </summary>
        private void InitTimer()
        {
            // DispatcherTimers tick on the thread that built this instance, so it must be built on
            // the UI thread; Tick handlers then run there alongside the serial threads, and the
            // retry tick holds commLock like DataReceived.
            reqTimer = new DispatcherTimer();
            commTimer = new DispatcherTimer();
            // Each tick fires once, because the handler stops the timer first. Any further wait
            // starts from the ctlCommWrite or DataWrite call made in the tick.
            reqTimer.Tick += new EventHandler((sender, e) =>
            {
                lock (this.commLock)
                {
                    if (reqTimer.IsEnabled)
                    {
                        reqTimer.Stop();
                    }
                    // リトライ回数をオーバー
                    if (RetryCount > RETRY_N1)
                    {
                        ErrText = Resource.Properties.Resources.Msg_ProcessingFailed;
                        IsError = true;
                        return;
                    }
                    switch (Mode)
                    {
                        // ENQ送信時
                        case CommMode.Master_ENQ:
                            // The count is incremented here but not in Master_ENQ_WAIT, so one EOT
                            // and ENQ cycle counts once.
                            RetryCount++;
                            ctlCommWrite(IsConnect);
                            break;
                        // テキスト送信時
                        case CommMode.Master_Text:
                            // データの送信
                            DataWrite(inTextData);
                            RetryCount++;
                            break;
                        // In the slave phase a timeout is not retried. The device did not send its
                        // next step in time.
                        case CommMode.Slave_ENQ:
                        case CommMode.Slave_Text:
                            ErrText = Resource.Properties.Resources.Err_NoResponse;
                            IsError = true;
                            break;
                        // ENQ送信待機時
                        case CommMode.Master_ENQ_WAIT:
                            // IsConnect is false after the EOT, so this sends ENQ and returns Mode
                            // to Master_ENQ.
                            ctlCommWrite(IsConnect);
                            break;
                        default:
                            break;
                    }
                }
            });
            // This handler does not take commLock. It only sets the error flags, which the worker
            // loop polls.
            commTimer.Tick += new EventHandler((sender, e) =>
            {
                if (commTimer.IsEnabled)
                {
                    commTimer.Stop();
                }
                    ErrText = Resource.Properties.Resources.Err_Timeout;
                    IsError = true;
            });
        }
    }
}
