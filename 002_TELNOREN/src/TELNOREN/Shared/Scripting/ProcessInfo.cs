namespace TELNOREN.Shared.Scripting
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// A class for storing information about the running of an executable.
    /// </summary>
    public class ProcessInfo
    {
        /// <summary>
        /// Every handler is registered through the Process setter, which also detaches it from any
        /// earlier process.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Initializes a new instance of the ProcessInfo class.
        /// </summary>
        public ProcessInfo(Process process)
            : this(process, null, null, null)
        {
        }

        //// Since the Contents of these streams will only likely be shown all at once when the
        //// script exits, it should be better to store them as a single string.
        private StringBuilder  _stdout = new StringBuilder();
        private StringBuilder _stderr = new StringBuilder();

        /// <summary>
        /// Initializes a new instance of the ProcessInfo class.
        /// </summary>
        public ProcessInfo(Process process, Action<string> onStdOut, Action<string> onStdError, Action onExit)
        {
            this.Process = process;
            this.OnStdOutHandler = onStdOut;
            this.OnStdErrHandler = onStdError;
            this.OnExitHandler = onExit;

            this.FailedToStart = false;
        }

        /// <summary>
        /// In this form no process is attached, so no output or exit code is ever recorded.
        /// </summary>
        public ProcessInfo(string failedToStartReason)
        {
            this.FailedToStart = true;
            this.FailureReason = failedToStartReason;
        }

        /// <summary>
        /// Gets the exit code produced by this script execution. Will only be accurate if
        /// the script has already finished executing.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// Gets the content of the StdOut stream
        /// </summary>
        public string StdOut { get { return _stdout.ToString(); } }

        /// <summary>
        /// Gets the content of the StdErr stream
        /// </summary>
        public string StdErr { get { return _stderr.ToString(); } }

        public bool FailedToStart { get; private set; }

        public string FailureReason { get; private set; }

        #region Handlers

        private Process Process
        {
            get
            {
                return _process;
            }

            set
            {
                if (_process == value)
                {
                    return;
                }

                if (_process != null)
                {
                    _process.OutputDataReceived -= this.OnStdOut;
                    _process.ErrorDataReceived -= this.OnStdErr;
                    _process.Exited -= this.OnExited;
                }

                _process = value;

                if (_process != null)
                {
                    // Without EnableRaisingEvents the Exited event would never fire, so ExitCode
                    // and the exit callback would never be set.
                    _process.EnableRaisingEvents = true;
                    _process.OutputDataReceived += this.OnStdOut;
                    _process.ErrorDataReceived += this.OnStdErr;
                    _process.Exited += this.OnExited;
                }
            }
        }

        /// <summary>
        /// Gets or sets the StdOut event handler. If the standard output produces some output,
        /// the given action will be executed.
        /// </summary>
        private Action<string> OnStdOutHandler { get; set; }

        /// <summary>
        /// Gets or sets the StdErr event handler. If the standard error produces some output, the
        /// given action will be executed.
        /// </summary>
        private Action<string> OnStdErrHandler { get; set; }

        /// <summary>
        /// Gets or sets the Exit event handler. If the script being executed exits, the given action
        /// will be executed.
        /// </summary>
        private Action OnExitHandler { get; set; }

        /// <summary>
        /// Event handler for stdout from the process we are running.
        /// </summary>
        /// <param name="sender">The process that outputted data</param>
        /// <param name="e">The stdout data args</param>
        private void OnStdOut(object sender, DataReceivedEventArgs e)
        {
            // Null data marks the end of the stream and is not recorded.
            if (e.Data == null)
            {
                return;
            }

            if (this.OnStdOutHandler != null)
            {
                this.OnStdOutHandler(e.Data);
            }

            // Output and error events can arrive on other threads, so reads of StdOut may see
            // partial text while the process is still running.
            _stdout.AppendLine(e.Data);
        }

        /// <summary>
        /// Event handler for stderr from the process we are running.
        /// </summary>
        /// <param name="sender">The process that outputted data</param>
        /// <param name="e">The stderr data args</param>
        private void OnStdErr(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }

            if (this.OnStdErrHandler != null)
            {
                this.OnStdErrHandler(e.Data);
            }

            _stderr.AppendLine(e.Data);
        }

        /// <summary>
        /// Event handler for exiting the process we are running.
        /// </summary>
        /// <param name="sender">The process that has triggered the event</param>
        /// <param name="e">The event args</param>
        private void OnExited(object sender, EventArgs e)
        {
            // Waiting here lets the asynchronous stdout/stderr readers deliver their last lines.
            this.Process.WaitForExit();

            // The exit code is read before the handler runs, so the callback can rely on ExitCode.
            this.ExitCode = this.Process.ExitCode;

            if (this.OnExitHandler != null)
            {
                this.OnExitHandler();
            }

            // Clearing Process unhooks all three handlers, so no events reach this object after
            // exit.
            Process = null;
        }

        #endregion Handlers
    }
}
