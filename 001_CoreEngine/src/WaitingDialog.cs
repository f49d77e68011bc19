/*
 * Runs one delegate from a RuningObjectReflection while a modal progress dialog is up, either on a
 * worker thread or, when UseNewThread is false, on the UI thread inside OnLoad. Callers set it up
 * with Initialize and then call Start, which blocks in ShowDialog until the form closes, normally
 * through Finished, after which ResultObject holds the return value. The running code reports
 * through Output, SetProgressNextPosition and SetFinishProgressPosition, which marshal onto the UI
 * thread and first show any pending cancel question. A cancel request from the button or the close
 * box sets _paused, a YesNo question then sets _canceled, and volatile flags carry this state
 * between the UI, worker and thread-pool threads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace CoreEngine
{
    /// <summary>
    /// Диалог ожидания выполнения какой-либо операции
    /// </summary>
    internal class WaitingDialog : Form
    {
        /// <summary>
        /// Each flag is volatile because it is written on one of the UI, worker or thread-pool
        /// threads and read on another.
        /// </summary>
        private volatile bool _finished; // флаг указания выполнения потока
        private volatile bool _canceled; // указывает на отмену потока
        /// <summary>
        /// Set while a cancel request waits for its question; ShowCancelMethodAsyncImplement clears
        /// it before asking, and Finished clears it if the task ends first.
        /// </summary>
        private volatile bool _paused; // окно отмены открыто
        private volatile bool _started; // флаг запуска окна с мгновенным отображением
        /// <summary>
        /// Set once the cancel question has been answered or the task has finished; the wait loop
        /// in OnClosing polls it and resets it afterwards.
        /// </summary>
        private volatile bool _cancelEvent; // произведено событие
        /// <summary>
        /// Set just before ShowDialog; until then ChangeVisible does nothing.
        /// </summary>
        private volatile bool _formShowed; // менялась видимость формы ожидания

        private bool _manualEnableButtonCancel; // предоставляет доступ к кнопке ABORT по своеому усмотрению
        /// <summary>
        /// Error captured in Process or Start and reported by Finished through AsyncError; a
        /// ThreadAbortException is stored as null, so an abort shows no message.
        /// </summary>
        private Exception _savedException;

        private IWin32Window _owner;
        /// <summary>
        /// Worker started by Start; Process sets it to null when the task ends, so a later
        /// Stop(true) aborts nothing.
        /// </summary>
        private Thread _thread;

        #region -- Init --

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.PictureBox _pictureEdit;
        private System.Windows.Forms.Label _waitingLabel;
        private System.Windows.Forms.Label _headerLabel;
        private System.Windows.Forms.Panel _progressBarPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitingDialog));
            this._tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this._progressBarPanel = new System.Windows.Forms.Panel();
            this._cancelButton = new System.Windows.Forms.Button();
            this._waitingLabel = new System.Windows.Forms.Label();
            this._pictureEdit = new System.Windows.Forms.PictureBox();
            this._headerLabel = new System.Windows.Forms.Label();
            this._tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureEdit)).BeginInit();
            this.SuspendLayout();
            // 
            // _tableLayoutPanel
            // 
            this._tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tableLayoutPanel.ColumnCount = 3;
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this._tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._tableLayoutPanel.Controls.Add(this._progressBarPanel, 0, 1);
            this._tableLayoutPanel.Controls.Add(this._cancelButton, 1, 2);
            this._tableLayoutPanel.Controls.Add(this._waitingLabel, 0, 0);
            this._tableLayoutPanel.Location = new System.Drawing.Point(12, 58);
            this._tableLayoutPanel.Name = "_tableLayoutPanel";
            this._tableLayoutPanel.RowCount = 3;
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._tableLayoutPanel.Size = new System.Drawing.Size(415, 86);
            this._tableLayoutPanel.TabIndex = 5;
            // 
            // _progressBarPanel
            // 
            this._tableLayoutPanel.SetColumnSpan(this._progressBarPanel, 3);
            this._progressBarPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._progressBarPanel.Location = new System.Drawing.Point(3, 36);
            this._progressBarPanel.Name = "_progressBarPanel";
            this._progressBarPanel.Size = new System.Drawing.Size(409, 17);
            this._progressBarPanel.TabIndex = 5;
            // 
            // _cancelButton
            // 
            this._cancelButton.Location = new System.Drawing.Point(160, 59);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 0;
            this._cancelButton.Text = Properties.Resources.Cancel;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _waitingLabel
            // 
            this._tableLayoutPanel.SetColumnSpan(this._waitingLabel, 3);
            this._waitingLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._waitingLabel.Location = new System.Drawing.Point(3, 18);
            this._waitingLabel.Name = "_waitingLabel";
            this._waitingLabel.Size = new System.Drawing.Size(409, 13);
            this._waitingLabel.TabIndex = 3;
            this._waitingLabel.Text = Properties.Resources.WaitText + @"...  ";
            // 
            // _pictureEdit
            // 
            this._pictureEdit.Image = ((System.Drawing.Image)(resources.GetObject("_pictureEdit.Image")));
            this._pictureEdit.Location = new System.Drawing.Point(12, 12);
            this._pictureEdit.Name = "_pictureEdit";
            this._pictureEdit.Size = new System.Drawing.Size(40, 40);
            this._pictureEdit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this._pictureEdit.TabIndex = 1;
            this._pictureEdit.TabStop = false;
            // 
            // _headerLabel
            // 
            this._headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._headerLabel.Location = new System.Drawing.Point(62, 12);
            this._headerLabel.Name = "_headerLabel";
            this._headerLabel.Size = new System.Drawing.Size(365, 40);
            this._headerLabel.TabIndex = 2;
            this._headerLabel.Text = "Заголовок выполнения процесса";
            // 
            // WaitingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(439, 156);
            this.Controls.Add(this._headerLabel);
            this.Controls.Add(this._pictureEdit);
            this.Controls.Add(this._tableLayoutPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 190);
            this.Name = "WaitingDialog";
            this.ShowIcon = false;
            this.Text = "WaitingDialog";
            this._tableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pictureEdit)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        public WaitingDialog()
        {
            // обязательный вызов
            InitializeComponent();

            // Defaults: the cancel button is usable, the form stays off-screen until the delayed
            // reveal in Start, and the task runs on a separate thread.
            _manualEnableButtonCancel = true;
            AlwaysShown = false;
            UseNewThread = true;
        }

        /// <summary>
        /// Получает или задает признак доступности кнопки отмены действия.
        /// </summary>
        public bool EnableCancel
        {
            get { return _manualEnableButtonCancel; }
            // Stores the flag and enables or disables the button in one step; if the flag is false
            // when the form loads, OnLoad removes the button altogether.
            set { _cancelButton.Enabled = _manualEnableButtonCancel = value; }
        }

        /// <summary>
        /// Получает или задает заголовок.
        /// </summary>
        public string Header
        {
            get { return _headerLabel.Text; }
            set { _headerLabel.Text = value; }
        }

        /// <summary>
        /// Получает или задает текст о том, что выполняется.
        /// </summary>
        public string WaitingText
        {
            get { return _waitingLabel.Text; }
            set { _waitingLabel.Text = value; }
        }

        /// <summary>
        /// Объект, выполняющийся в потоке.
        /// </summary>
        public RuningObjectReflection RuningObject { get; private set; }

        /// <summary>
        /// Объект возвращаемый в результате выполнения потока.
        /// </summary>
        public Object ResultObject { get; private set; }

        /// <summary>
        /// Количество элементов в очереди
        /// </summary>
        public int WaitingCountElements { get; private set; }

        /// <summary>
        /// По умолчанию, диалог создается в отдельном потоке. <c>false</c> - означает, что диалог
        /// создается в том же потоке, что вызвал его
        /// </summary>
        public bool UseNewThread { get; set; }

        /// <summary>
        /// With cancelling disabled this reports false even if _canceled was set earlier.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                if (!_manualEnableButtonCancel) return false;
                return _canceled;
            }
        }

        /// <summary>
        /// Контрол прогресса выполнения операций
        /// </summary>
        public ProgressBar ProgressBar { get; private set; }
        #region -- public methods --

        /// <summary>
        /// Создает и инициализирует новый экземпляр <see cref="CoreEngine.WaitingDialog"/>
        /// </summary>
        /// <param name="headerText">
        /// Заголовок окна
        /// </param>
        /// <param name="objectToRun">
        /// Объект, выполняющийся в потоке
        /// </param>
        public void Initialize(string headerText, RuningObjectReflection objectToRun)
        {
            // -1 marks an unknown count and makes CreateProgressBar use a marquee bar.
            Initialize(headerText, -1, objectToRun);
        }

        /// <summary>
        /// Создает и инициализирует новый экземпляр <see cref="CoreEngine.WaitingDialog"/>
        /// </summary>
        /// <param name="headerText">
        /// Заголовок окна
        /// </param>
        /// <param name="waitingCountElements">
        /// Количество элементов очереди
        /// </param>
        /// <param name="objectToRun">
        /// Объект, выполняющийся в потоке
        /// </param>
        public void Initialize(string headerText, int waitingCountElements, RuningObjectReflection objectToRun)
        {
            // Both checks run before any state changes, so a failed call leaves the dialog as it
            // was.
            if (objectToRun == null)
                throw new ArgumentNullException("objectToRun");
            if (String.IsNullOrEmpty(headerText))
                throw new ArgumentNullException("headerText");

            Text = @"ImageStation";
            Header = headerText;

            // Initialize must run before Start, because Process reads RuningObject.
            WaitingCountElements = waitingCountElements;
            RuningObject = objectToRun;

            CreateProgressBar();
        }
        #endregion

        /// <summary>
        /// Builds the bar and docks it into _progressBarPanel; each call adds another control to
        /// the panel.
        /// </summary>
        private void CreateProgressBar()
        {
            // Если неизвестно кол-во элементов очереди присваиваем значение -1
            // так как минимум не может быть равен или больше чем максимум!
            if (WaitingCountElements == -1)
            {
                ProgressBar = new ProgressBar { Style = ProgressBarStyle.Marquee };
            }
            else
            {
                // For a count of 0 the bar starts with Minimum and Maximum both 0, and the first
                // SetProgressNextPosition raises Maximum to 1.
                ProgressBar = new ProgressBar
                {
                    Style = ProgressBarStyle.Continuous,
                    Maximum = WaitingCountElements,
                    Minimum = 0,
                    Step = 1,
                    Value = 0
                };
            }

            ProgressBar.Dock = DockStyle.Fill;
            ProgressBar.Visible = true;
            _progressBarPanel.Controls.Add(ProgressBar);
        }

        /// <summary>
        /// Событие отмены выполнения
        /// </summary>
        public event EventHandler OnCanceled;

        /// <summary>
        /// Runs on the UI thread; in same-thread mode that happens only while the task pumps
        /// messages, as Output does with Application.DoEvents.
        /// </summary>
        private void _cancelButton_Click(object sender, EventArgs e)
        {
            // Ignores repeat clicks while a question is already pending.
            if (!EnableCancel || _paused) return;

            _cancelButton.Enabled = false;
            _paused = true;
            if (InvokeRequired)
            {
                Invoke((Action)ShowCancelMethodAsyncImplement);
            }
            else
            {
                ShowCancelMethodAsyncImplement();
            }
        }

        /// <summary>
        /// Устанавлеивает следующее значение ProgressBar
        /// </summary>
        public void SetProgressNextPosition()
        {
            // Reads the property once so the null check and the later use see the same bar.
            var progressBar = ProgressBar;

            if (progressBar == null || IsCanceled) return;

            // если диалог выполняется в том же потоке, одностно или не существует необходимости вызывать Invoke
            if (InvokeRequired)
            {
                // Re-runs this method on the UI thread and blocks the worker until it returns,
                // including any cancel question shown there.
                Invoke((Action)SetProgressNextPosition);
                return;
            }

            // A pending close-box request gets its question here, between steps of the task.
            ShowCancelMethodAsyncImplement();

            // A marquee bar has no position. Otherwise, when Value equals Maximum, Maximum grows
            // first because Value may not exceed it: Maximum 3 and Value 3 become Maximum 4 and
            // Value 4.
            if (progressBar.Style != ProgressBarStyle.Marquee)
            {
                // если текущая позиция Progress bar'а равна максимуму, то увеличиваем макисмум на 1
                // чтобы на ProgressBar не была полностью заполнена, пока процесс выполняется
                if (progressBar.Value == progressBar.Maximum) progressBar.Maximum += 1;
                // увеличиваем значение Progress bar'а на 1
                progressBar.Value += 1;
            }
        }

        /// <summary>
        /// Устанавлеивает завершающую позицию ProgressBar
        /// </summary>
        public void SetFinishProgressPosition()
        {
            var progressBar = ProgressBar;

            // After a confirmed cancel the bar is left where it stopped.
            if (progressBar == null || IsCanceled) return;

            // если диалог выполняется в том же потоке, одностно или не существует необходимости вызывать Invoke
            if (InvokeRequired)
            {
                Invoke((Action)SetFinishProgressPosition);
                return;
            }

            // если не маркер
            if (progressBar.Style != ProgressBarStyle.Marquee)
            {
                // ставим завершающее значение контрола
                progressBar.Value = progressBar.Maximum;
            }
        }

        #region -- Start / Stop --

        /// <summary>
        /// Признак того, что диалог нужно показать в любом случае, даже если обработка потока завершилась до
        /// запуска 100 миллисекундного таймера (по умолчанию False)
        /// </summary>
        public bool AlwaysShown { get; set; }

        /// <summary>
        /// Запускает процесс диалога
        /// </summary>
        /// <param name="owner"></param>
        public void Start(IWin32Window owner)
        {
            // The owner is kept even on a repeat call, since message boxes use it as parent while
            // the form has no handle.
            _owner = owner;

            // A second Start while the first is active returns at once.
            if (_started) return;

            // In same-thread mode the task runs inside OnLoad and no watcher exists to reveal the
            // form later, so it is shown centred from the start.
            if (!UseNewThread) AlwaysShown = true;

            if (!Created)
            {
                // Placing the form at 10000,10000 keeps it out of view; the watcher below moves it
                // back only if the task is still running after about 1.5 seconds.
                if (!AlwaysShown)
                {
                    StartPosition = FormStartPosition.Manual;
                    Location = new Point(10000, 10000);
                }
                else
                {
                    StartPosition = FormStartPosition.CenterScreen;
                }
                // Creating the handle here lets InvokeRequired and Invoke work from the worker
                // before ShowDialog runs.
                CreateHandle();
            }
            try
            {
                // Set before the worker starts so OnClosing already treats the dialog as running.
                _started = true;

                if (UseNewThread)
                {
                    // The worker gets the caller's UI culture, which Process applies again on its
                    // own thread.
                    _thread = new Thread(Process)
                    {
                        CurrentUICulture = Thread.CurrentThread.CurrentUICulture
                    };
                    _thread.Start(RuningObject);

                    if (!AlwaysShown)
                    {
                        // Thread-pool watcher: up to 15 rounds of joining the worker for 100 ms
                        // each, quitting as soon as the task is finished or cancelled or the join
                        // succeeds; only a task still running after all rounds brings the form
                        // into view.
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            for (int i = 0; i < 1500; i += 100)
                            {
                                if (_finished || _canceled) return;
                                if (((Thread)state).Join(TimeSpan.FromMilliseconds(100)))
                                {
                                    if (i >= 1500) break;
                                    return;
                                }
                            }
                            try
                            {
                                // CenterToParent must run on the UI thread; if the form is already
                                // disposed the reveal is skipped.
                                Invoke((Action)CenterToParent);
                            }
                            catch (ObjectDisposedException)
                            {
                                // ignored
                            }
                        }, _thread);
                    }
                }

                // From here ChangeVisible may toggle the form.
                _formShowed = true;
                if (InvokeRequired)
                {
                    // When the handle belongs to another thread the modal loop runs there, and
                    // this Invoke blocks until the dialog closes.
                    Invoke((Func<IWin32Window, DialogResult>)ShowDialog, owner);
                }
                else
                {
                    ShowDialog(owner);
                }
            }
            catch (Exception ee)
            {
                // A failure while starting is handled like a task ending with that error: Finished
                // closes the form and reports it.
                _savedException = ee;
                Finished();
            }
        }

        /// <summary>
        /// Получает дескриптор окна.
        /// </summary>
        public IntPtr SafeHandle { get; private set; }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Keeps a copy of the handle that can be read without going through Control.Handle.
            SafeHandle = Handle;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!EnableCancel)
            {
                // Shrinks the form by twice the button height and removes the control box, so the
                // window offers no way to cancel.
                var height = 2 * _cancelButton.Height;
                _cancelButton.Parent.Controls.Remove(_cancelButton);
                _tableLayoutPanel.RowCount = 2;
                MinimumSize = new Size(Width, Height - height);
                Size = MinimumSize;
                ControlBox = false;
            }

            base.OnLoad(e);

            // In same-thread mode the whole task runs here on the UI thread and OnLoad returns
            // only when it ends; messages are processed meanwhile only when the task calls Output.
            if (!UseNewThread)
                Process(RuningObject);
        }

        /// <summary>
        /// Останавливает работу диалога. Прерывает процесс в потоке
        /// </summary>
        public void Stop(bool abortThread = false)
        {
            // Abort applies only to a worker thread; Process turns the ThreadAbortException into a
            // silent finish, and Finished then closes the form.
            if (abortThread && UseNewThread)
            {
                if (_thread != null) _thread.Abort();
            }
            else if (Created)
            {
                // While the task is still running, OnClosing turns this close into a cancel
                // request instead.
                Close();
            }
        }

        private void Process(object param)
        {
            // param is the RuningObject passed by Start, or RuningObject itself in same-thread
            // mode.
            var runingObject = param as RuningObjectReflection;
            try
            {
                // OPTIMIZATION: #1003 Всю работу с картинками делаем с учетом региональных настроек
                // класс PDF2IMAGE.dll не воспринимает уже установленные региональные настройки
                // для создания thread'а и должен выполнять работу только в том потоке, где и работает.
                // Иначе возможно смещение цветопередачи. В результате мы переменновали региональный стандарт работы ThreadWorker'а
                if (UseNewThread)
                    Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentUICulture;

                // The delegate's boxed return value becomes ResultObject; for a void delegate
                // DynamicInvoke returns null.
                ResultObject = runingObject.Action.DynamicInvoke(runingObject.Args);
            }
            catch (Exception ex)
            {
                _savedException = ex is ThreadAbortException ? null : ex;

                // For a delegate declared to return bool, a failure sets ResultObject to false;
                // other return types keep whatever ResultObject held.
                var returnType = runingObject != null && (runingObject.Action != null && (runingObject.Action.Method != null))
                                    ? runingObject.Action.Method.ReturnType
                                    : null;
                if (returnType != null && returnType.IsValueType && returnType == typeof(bool))
                {
                    ResultObject = false;
                }
            }
            finally
            {
                // Cleared first so a later Stop(true) finds no thread to abort.
                _thread = null;
                // Finished touches controls, so from the worker it goes through Invoke, and only
                // when a handle exists to invoke on.
                if (InvokeRequired && IsHandleCreated)
                {
                    Invoke((Action)Finished);
                }
                else
                {
                    Finished();
                }
            }
        }
        #endregion

        protected override void OnClosing(CancelEventArgs e)
        {
            // While the task runs a close attempt is refused and turned into a cancel request, the
            // same as the cancel button.
            if (_started && !_finished)
            {
                e.Cancel = true;

                if (EnableCancel && !_paused)
                {
                    _cancelButton.Enabled = false;
                    _paused = true;
                    // DoEvents keeps processing the worker's Invoke calls, one of which shows the
                    // question and sets _cancelEvent. In same-thread mode the task itself is
                    // below this call and shows the question once this returns, so nothing waits.
                    while (UseNewThread && !_cancelEvent)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    _cancelEvent = false;
                }
            }
            // Precedence is (e.Cancel && _finished) || !_started: a refused close goes through
            // after all if the task finished during the wait, and a dialog that never started
            // always closes.
            if (e.Cancel && _finished || !_started)
            {
                e.Cancel = false;
            }
            base.OnClosing(e);
        }

        private void ShowCancelMethodAsyncImplement()
        {
            // Clearing _paused before the modal box keeps a nested call made while the box pumps
            // messages from asking a second time.
            if (_paused)
            {
                _paused = false;
                // The default button is No, so pressing Enter lets the task go on.
                _canceled =
                    MessageBox.Show(Created ? this : _owner, Properties.Resources.CancelExecutionQuestion, Properties.Resources.Question
                        , MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                // Marks the request as answered for the OnClosing wait loop, whatever the answer
                // was.
                _cancelEvent = true;
                // Raised only on Yes; nothing here stops the task, but from now on Output and the
                // progress methods do nothing.
                if (_canceled && OnCanceled != null)
                    OnCanceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Вызывается после завершения потока
        /// </summary>
        private void Finished()
        {
            // _cancelEvent is set too, so an OnClosing loop waiting for an answer stops waiting.
            _finished = true;
            _cancelEvent = true;
            // If the form stays open, its button now reads as a close button.
            _cancelButton.Text = Properties.Resources.Close;
            // SetFinishProgressPosition skips the fill when the run was cancelled.
            SetFinishProgressPosition();
            // A cancel request still waiting for its question is dropped and the form isn't closed
            // here; otherwise Stop closes it, which OnClosing now allows because _finished is set.
            if (_paused)
            {
                _paused = false;
            }
            else
            {
                Stop();
            }

            if (_savedException != null)
            {
                // DynamicInvoke wraps an exception thrown by the delegate in
                // TargetInvocationException, so the inner exception carries the real message.
                if (_savedException.InnerException != null)
                {
                    AsyncError(_savedException.InnerException);
                }
                else
                {
                    AsyncError(_savedException);
                }
            }
        }

        /// <summary>
        /// Выводит в Waiting Text
        /// </summary>
        /// <param name="message">Выводимое сообщение</param>
        public void Output(string message)
        {
            if (IsCanceled)
                return;

            if (InvokeRequired)
            {
                Invoke((Action<string>)Output, message);
                return;
            }

            ShowCancelMethodAsyncImplement();

            WaitingText = message;
            Application.DoEvents();
        }

        private void AsyncError(Exception ex)
        {
            // Hides the form before the error box; without a handle the box is parented to the
            // owner passed to Start.
            if (Created)
                Hide();

            MessageBox.Show(Created ? this : _owner, ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public void ChangeVisible(bool visible)
        {
            // Does nothing on a disposing form, when the visibility already matches, or before
            // Start has reached ShowDialog.
            if (IsDisposed || Disposing)
                return;

            if (Visible == visible || !_formShowed)
                return;

            Visible = visible;
        }
    }
}
