using System;
using System.Windows.Forms;
using CoreEngine.Properties;

namespace CoreEngine
{
    /// <summary>
    /// All state is static, so only one waiting dialog exists at a time, and a Wait call made while
    /// one is open runs inside it.
    /// </summary>
    public class WaitingHelper
    {
        static WaitingDialog _waitingDlg;
        static bool _isCanceled;

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, int waitingCountElements, RuningObjectReflection objectToRun)
        {
            return Wait(owner, headerText, waitingCountElements, true, false, objectToRun);
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, bool enableCancel, RuningObjectReflection objectToRun)
        {
            return Wait(owner, headerText, -1, enableCancel, false, objectToRun);
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, RuningObjectReflection objectToRun)
        {
            return Wait(owner, headerText, -1, true, false, objectToRun);
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, int waitingCountElements, bool enableCancel, Delegate action, params object[] args)
        {
            return Wait(owner, headerText, waitingCountElements, enableCancel, false, new RuningObjectReflection(action, args));
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, int waitingCountElements, Delegate action, params object[] args)
        {
            return Wait(owner, headerText, waitingCountElements, true, false, new RuningObjectReflection(action, args));
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, Delegate action, params object[] args)
        {
            return Wait(owner, headerText, -1, true, false, new RuningObjectReflection(action, args));
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, bool enableCancel, Delegate action, params object[] args)
        {
            return Wait(owner, headerText, -1, enableCancel, false, new RuningObjectReflection(action, args));
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        ///     Form have "Cancel" and marque progress bar
        /// </summary>
        public static object Wait(IWin32Window owner, string headerText, bool enableCancel, bool alwaysShown, Delegate action, params object[] args)
        {
            return Wait(owner, headerText, -1, enableCancel, alwaysShown, new RuningObjectReflection(action, args));
        }

        public static object Wait(IWin32Window owner, string headerText, bool enableCancel, bool alwaysShown, Delegate action, bool useNewThread, params object[] args)
        {
            return Wait(owner, headerText, -1, enableCancel, alwaysShown, new RuningObjectReflection(action, args), useNewThread);
        }

        /// <summary>
        ///     Execute objectToRun and shows progress form with output text. 
        /// </summary>
        /// <param name="owner">form parent</param>
        /// <param name="headerText">text on waiting form</param>
        /// <param name="waitingCountElements">if -1, then marque progress bar</param>
        /// <param name="objectToRun">object to run in new thread</param>
        public static object Wait(IWin32Window owner, string headerText, int waitingCountElements, bool enableCancel, bool alwaysShown, RuningObjectReflection objectToRun, bool useNewThread = true)
        {
            // A nested Wait does not open a second dialog. It advances the open dialog's progress,
            // shows the new header and runs the action directly. Its waiting count, cancel and
            // visibility settings are ignored.
            if (IsWaiting)
            {
                NextStep(headerText);
                return Invoke(objectToRun.Action, objectToRun.Args);
            }

            _waitingDlg = new WaitingDialog();
            // The flag is reset before starting so that a cancel left over from an earlier run
            // cannot stop this one.
            _isCanceled = false;
            try
            {
                _waitingDlg.AlwaysShown = alwaysShown;
                _waitingDlg.UseNewThread = useNewThread;
                _waitingDlg.Initialize(headerText, waitingCountElements, objectToRun);
                _waitingDlg.EnableCancel = enableCancel;
                // ResultObject is read as soon as Start returns.
                _waitingDlg.Start(owner);
                return _waitingDlg.ResultObject;
            }
            catch (Exception err)
            {
                // A failure is shown to the user and turned into a null result, so callers cannot
                // tell it apart from an action that returned null.
                MessageBox.Show(owner, err.Message, Resources.Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return null;
            }
            finally
            {
                // Clearing the static field makes IsWaiting false again, so the next Wait creates
                // a fresh dialog and helper calls made afterwards do nothing.
                if (_waitingDlg != null)
                {
                    _waitingDlg.Dispose();
                }
                _waitingDlg = null;
                // NextStep called after the run reports not cancelled.
                _isCanceled = false;
            }
        }

        public static bool IsWaiting
        {
            // A dialog that is being disposed or is already disposed counts as not waiting, so
            // helpers stay quiet during teardown.
            get { return _waitingDlg != null && !_waitingDlg.Disposing && !_waitingDlg.IsDisposed; }
        }

        public static IntPtr FormHandle
        {
            // This throws NullReferenceException when no dialog is open.
            get { return _waitingDlg.SafeHandle; }
        }

        /// <summary>
        ///     OnCanceled event
        /// </summary>
        public static event EventHandler OnCanceled
        {
            // Handlers go onto the current dialog only. A handler added while nothing is waiting
            // is dropped silently, and none carry over to a later dialog.
            add
            {
                if (IsWaiting)
                {
                    _waitingDlg.OnCanceled += value;
                }
            }
            remove
            {
                if (IsWaiting)
                {
                    _waitingDlg.OnCanceled -= value;
                }
            }
        }

        /// <summary>
        ///     Set new output text
        /// </summary>
        public static void SetText(string text)
        {
            if (IsWaiting)
            {
                _waitingDlg.Output(text);
            }
        }

        /// <summary>
        ///     Increment progress in progressBar
        /// </summary>
        public static bool NextStep()
        {
            if (IsWaiting)
            {
                _waitingDlg.SetProgressNextPosition();
                // This copies the dialog's cancel state. With no dialog open, the last copied
                // value is returned.
                _isCanceled = _waitingDlg.IsCanceled;
                if (!_waitingDlg.UseNewThread)
                {
                    // When the action runs on the UI thread, pumping messages here lets the dialog
                    // repaint and notice a Cancel click.
                    Application.DoEvents();
                }
            }
            return !_isCanceled;
        }

        /// <summary>
        ///     Set new output text and increment progress in progressBar
        /// </summary>
        public static bool NextStep(string text)
        {
            if (IsWaiting)
            {
                _waitingDlg.Output(text);
                _waitingDlg.SetProgressNextPosition();
                _isCanceled = _waitingDlg.IsCanceled;
                if (!_waitingDlg.UseNewThread)
                {
                    Application.DoEvents();
                }
            }
            return !_isCanceled;
        }

        /// <summary>
        ///     Execute method on the waiting form's thread and return its result
        /// </summary>
        public static object Invoke(Delegate method)
        {
            // This pumps messages before and after the call so a same-thread dialog stays
            // responsive.
            if (IsWaiting && _waitingDlg != null && !_waitingDlg.UseNewThread)
            {
                Application.DoEvents();
            }
            // The call is marshalled to the dialog's thread only when required. Otherwise
            // DynamicInvoke runs it here, which wraps any exception in TargetInvocationException.
            object result = IsWaiting && _waitingDlg.InvokeRequired ? _waitingDlg.Invoke(method) : method.DynamicInvoke(null);
            if (IsWaiting && _waitingDlg != null && !_waitingDlg.UseNewThread)
            {
                Application.DoEvents();
            }
            return result;
        }

        public static object Invoke(Delegate method, params object[] args)
        {
            if (IsWaiting && _waitingDlg != null && !_waitingDlg.UseNewThread)
            {
                Application.DoEvents();
            }
            object ret = IsWaiting && _waitingDlg.InvokeRequired ? _waitingDlg.Invoke(method, args) : method.DynamicInvoke(args);
            if (IsWaiting && _waitingDlg != null && !_waitingDlg.UseNewThread)
            {
                Application.DoEvents();
            }
            return ret;
        }

        public static void ChangeVisible(bool visible)
        {
            if (IsWaiting)
            {
                if (_waitingDlg.InvokeRequired)
                {
                    // ChangeVisible touches the form, so it must run on the dialog's own thread.
                    _waitingDlg.Invoke(new Action<bool>(_waitingDlg.ChangeVisible), new object[] { visible });
                }
                else
                {
                    _waitingDlg.ChangeVisible(visible);
                }
            }
        }

        public static void Abort()
        {
            if (IsWaiting)
            {
                _waitingDlg.Stop(true);
            }
        }

    }
}
