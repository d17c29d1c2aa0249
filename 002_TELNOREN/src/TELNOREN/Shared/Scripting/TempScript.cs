using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Text;
using System.IO;

#pragma warning disable 0067

namespace TELNOREN.Shared.Scripting
{
	/// <summary>
	/// Writes the given contents to a temporary shell or batch file under Directory, runs it
	/// through bash or cmd.exe and reports its output lines and its exit through events or
	/// callbacks.
	/// </summary>
	public class TempScript : IDisposable
	{
		public event EventHandler<StreamEventArgs> StdOut;
		public event EventHandler<StreamEventArgs> StdError;
		public event EventHandler<EventArgs> Exited;
		/// <summary>
		/// Shared by every instance to pick temp file names. Seeded from the current millisecond,
		/// so the seed is only one of 1000 values.
		/// </summary>
		private static Random _random = new Random(DateTime.Now.Millisecond);

		public TempScript(string directory, string contents)
		{
			Directory = directory;
			Contents = contents;
		}

		public string Directory { get; private set; }
		public string Contents { get; private set; }
		private string TempFilePath { get; set; }

        /// <summary>
        /// Replacing the process through the CurrentProcess setter moves the output and exit
        /// handlers from the old process to the new one. This means at most one process feeds this
        /// object's events at a time.
        /// </summary>
        private Process _currentProcess;
        private Process CurrentProcess
        {
            get{
                return _currentProcess;
            }
            set{
                // Assigning the same process again returns early, so its handlers are never
                // attached twice.
                if(value == _currentProcess)
                    return;

                if(_currentProcess != null)
                {
                    _currentProcess.OutputDataReceived -= OnProcessStdOut;
                    _currentProcess.ErrorDataReceived -= OnProcessStdError;
                    _currentProcess.Exited -= OnProcessExited;
                }
                
                _currentProcess = value;

                if(_currentProcess != null)
                {
                    _currentProcess.OutputDataReceived += OnProcessStdOut;
                    _currentProcess.ErrorDataReceived += OnProcessStdError;
                    _currentProcess.Exited += OnProcessExited;
                }
            }
        }

		private static bool IsNix
		{
			get
			{
				// Both Unix and MacOSX count as Unix-like here. That choice decides the file
				// extension, the interpreter, the shebang line and the PATH changes.
				return  Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
			}
		}

		#region Implementation of IDisposable

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Deletes the file written by the last SetupTempProcess call. Each run overwrites
				// TempFilePath, so only the newest temp file is removed here.
				File.Delete(TempFilePath);
				TempFilePath = string.Empty;
			}
			catch (Exception e)
			{
				// Other exception types are swallowed here. In that case TempFilePath is left
				// unchanged.
				if (e is IOException || e is UnauthorizedAccessException)
				{
					//not sure what to do here, we can't clean up the temp script
					//throwing is reasonable, since the whole purpose of the batch script is to do stuff
					throw e;
				}
			}
		}

		#endregion

		/// <summary>
		/// Runs the script and waits for the process to exit.
		/// </summary>
		public ProcessInfo RunAndWait()
		{
			ProcessInfo info = null;
			// Disposing the process at the end of this block does not delete the temp file. That
			// only happens when Dispose is called on this object.
			using (Process process = SetupTempProcess())
            {
                info = new ProcessInfo(process);

				// Both read calls below need the process to have started already, with standard
				// output and standard error redirected as SetupTempProcess does.
				process.Start();

				//Allows us to start reading the output
				process.BeginOutputReadLine();

				//Dito above :D
				process.BeginErrorReadLine();

				//Just wait on the exit of the script
				process.WaitForExit();
			}
			

			return info;
		}

		/// <summary>
		/// Runs the script.
		/// </summary>
		public ProcessInfo Run()
		{
			return Run(null, null, null);
		}

		public ProcessInfo Run(Action<string> onStdOut, Action<string> onStdError, Action onExit)
		{
			ProcessInfo info = null;
			try
            {
                CurrentProcess = SetupTempProcess();

                // When the run ends, the caller's onExit runs first and then Dispose deletes the
                // temp file.
                Action onExitWrapper = delegate
                {
                    if (onExit != null)
                    {
                        onExit();
                    }

                    Dispose();
                };

                info = new ProcessInfo(CurrentProcess, onStdOut, onStdError, onExitWrapper);

                // This must be set before Start for the Exited event, and with it the temp file
                // cleanup, to fire.
                CurrentProcess.EnableRaisingEvents = true;
                CurrentProcess.Start();

                CurrentProcess.BeginOutputReadLine();
                CurrentProcess.BeginErrorReadLine();
			}
			catch (Exception e)
			{
                // Detaches the handlers from the process that failed to start. The error text is
                // returned instead of being thrown.
                CurrentProcess = null;
				return new ProcessInfo(e.ToString());
			}
			return info;
		}

		#region Internals

		/// <summary>
		/// On Unix-like systems, /usr/local/bin and /usr/bin are added after the inherited PATH, so
		/// entries already in PATH take precedence. For example, "/opt/x" becomes
		/// "/opt/x:/usr/local/bin:/usr/bin". Nothing changes when PATH is absent.
		/// </summary>
		private static void SetupProcessEnvironment(ProcessStartInfo info)
		{
			//set up final path
			if (info.EnvironmentVariables.ContainsKey("PATH") && IsNix)
			{
				//use environment path
				string path = info.EnvironmentVariables["PATH"];

				//add system path info
				info.EnvironmentVariables["PATH"] = string.Format("{0}:{1}:{2}", path, "/usr/local/bin", "/usr/bin");
			}
		}


		private Process SetupTempProcess()
		{
			//get file name
			string filename = string.Format("temp-{0}.{1}", _random.Next(), IsNix ? "sh" : "bat");

			TempFilePath = Path.Combine(Directory, filename);
			string interpreter = IsNix ? "bash" : "cmd.exe";

			File.WriteAllText(TempFilePath, GenerateScript(Contents));

			//NOTE: thank you https://stackoverflow.com/questions/3667311/run-batch-file-from-process-start
			//for helping me undersand how to properly do this!
			Process process = new Process();
			process.StartInfo.WorkingDirectory = Directory;
			process.StartInfo.FileName = interpreter;
			// On Unix this gives a leading space and then the quoted path, for example `
			// "dir/temp-1.sh"`. On Windows it gives `/c "dir\temp-1.bat"`, and cmd.exe exits once
			// the script finishes.
			process.StartInfo.Arguments = string.Format("{0} \"{1}\"", IsNix ? string.Empty : "/c",TempFilePath);
			process.StartInfo.CreateNoWindow = true;
			// UseShellExecute must be false for stream redirection and for
			// EnableRaisingEvents-based output handling.
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;

			//set up final path
			SetupProcessEnvironment(process.StartInfo);
			return process;
		}

		/// <summary>
		/// Generates the script with core head attached
		/// </summary>
		/// <param name="contents">The contents.</param>
		/// <returns>System.String.</returns>
		private string GenerateScript(string contents)
		{
			StringBuilder sb = new StringBuilder();
			if (IsNix)
			{
				// A bash shebang goes first so the file also runs directly. Windows contents are
				// written unchanged.
				sb.Append("#!/bin/bash").AppendLine().Append(contents);
			}
			else //assume windows
			{
				sb.Append(contents);
			}
			return sb.ToString();
		}

		#endregion

		#region From UnityScript Launcher

		private void SafeRaise<TEvent>(EventHandler<TEvent> handler, TEvent @event) where TEvent : EventArgs
		{
			// Copying the delegate first means a handler removed on another thread cannot make the
			// null check pass and the call fail.
			EventHandler<TEvent> handler1 = handler;
			if (handler1 != null)
			{
				handler1(this, @event);
			}
		}

		private void OnProcessStdOut(object sender, DataReceivedEventArgs e)
		{
			// A null Data marks the end of the stream. It is not forwarded as a line.
			if (e.Data == null)
				return;

			this.SafeRaise(StdOut, new StreamEventArgs(e.Data));
		}

		private void OnProcessStdError(object sender, DataReceivedEventArgs e)
		{
			if (e.Data == null)
				return;

			this.SafeRaise(StdError, new StreamEventArgs(e.Data));
		}

		private void OnProcessExited(object sender, EventArgs e)
		{
			// Listeners run before the handlers are detached. Once this finishes, a later Run
			// starts with a clean process.
			((Process)sender).WaitForExit();
			this.SafeRaise(Exited, EventArgs.Empty);
            CurrentProcess = null;
		}

		#endregion
	}
}
