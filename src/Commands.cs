/*
 * Loads a script of comma-separated lines into Command objects and runs them in order on a
 * background thread, reporting progress and completion through IController. Execute treats some
 * commands as control flow: RESTART returns to the start, ASK_USER, GET_OS and RUN_CMD store a
 * last result that SKIP_IF tests, the SKIP_IF commands jump via SkipTo, and COMPLETE ends the run.
 * The next command index is kept in a file at the target's state path so a later start resumes
 * there, and the file is deleted when a run ends. LoadFromFile fills the list before
 * StartExecThread runs it; StopExecThread and Dispose end a running thread.
 */
using System;
using System.Collections.Generic;
using DILibClr;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

namespace OSLoader
{
	public sealed class Commands : IDisposable
	{
	    private readonly IController   m_clsController;
	    private readonly ITarget       m_clsTarget;
	    
	    private          Thread        m_clsExecThread;
	    /// <summary>
	    /// Set after each command from its return code and from Log.HasErrors, so any logged error
	    /// ends the run; StartExecThread resets it.
	    /// </summary>
	    public           bool          HasErrors { get; private set; }

        private List<Command> m_aclsCommands = new List<Command>();

		/// <summary>
		/// Result of the last ASK_USER, GET_OS or RUN_CMD command, which SKIP_IF conditions are
		/// compared against.
		/// </summary>
		private string m_strLastQueryResult = string.Empty;
		/// <summary>
		/// Valid choices for that result; RUN_CMD sets it to null, which turns off the SKIP_IF
		/// option check.
		/// </summary>
		private string[] m_astrLastQueryOptions;

        public Commands( IController clsController, ITarget clsTarget )
		{
            HasErrors = false;
            m_clsController = clsController;
            m_clsTarget     = clsTarget;
		}
        
		~Commands()
		{
			this.Dispose();
		}

		public void Dispose()
		{
		    GC.SuppressFinalize(this);

		    StopExecThread();
			Utils.SafeDispose(m_aclsCommands);
		}

		public void UpdateParams()
		{
			foreach ( Command clsCommand in m_aclsCommands )
			{
				clsCommand.UpdateParams();
			}
		}

		/// <summary>
		/// The current commands are disposed first, so they are gone even if loading fails. Lines
		/// that ProcessLine rejects are skipped, and false is returned only when opening or reading
		/// the file throws.
		/// </summary>
		public bool LoadFromFile( string strFnm )
		{
            bool bRetVal;
			try
			{
				Utils.SafeDispose(m_aclsCommands);
				m_aclsCommands = new List<Command>();

				using ( var sr = new StreamReader(strFnm) )
				{
					string strLine;
					while ( ( strLine = sr.ReadLine() ) != null )
					{
						Command clsCommand = ProcessLine(strLine);
						if ( clsCommand != null )
						{
							m_aclsCommands.Add(clsCommand);
						}
					}

				    bRetVal = true;
				}
			}
			catch ( Exception ex )
			{
				Log.Excpt(ex, "LoadFromFile({0})", strFnm);
				bRetVal = false;
			}

			return bRetVal;
		}

		/// <summary>
		/// A numeric target moves forward that many places modulo the list length, e.g. 10
		/// commands, index 8, skip 4 gives 2. Other text is a label, matched case-insensitively
		/// against parameter 0 of each command, starting after the current one and wrapping; the
		/// first match wins. An empty or unmatched target returns false and leaves nNewIdx at the
		/// current index.
		/// </summary>
		private bool SkipTo( int nCurrentIdx, string strSkipTarget, out int nNewIdx )
		{
		    nNewIdx = nCurrentIdx;
		    bool bRetVal;
			if ( !string.IsNullOrEmpty(strSkipTarget) )
			{
				try
				{
					var nSkipCount = int.Parse(strSkipTarget);

					nNewIdx = (nCurrentIdx + nSkipCount) % m_aclsCommands.Count;
					bRetVal = true;
					Log.Inf("Skipping {0} commands: {1}->{2}", nSkipCount, nCurrentIdx, nNewIdx);
				}
				catch ( FormatException )
				{
					// See if the parameter is a label to skip to.
					bRetVal = false;
					for ( var i = 0; !bRetVal && i < m_aclsCommands.Count; i++ )
					{
						var idx = (nCurrentIdx + i + 1) % m_aclsCommands.Count;
						Log.Inf("Skipping: {0}", this.m_aclsCommands[idx].ActionLabel);
						if ( strSkipTarget.Equals(this.m_aclsCommands[idx].GetParam(0), StringComparison.InvariantCultureIgnoreCase) )
						{
							nNewIdx = idx;
							bRetVal = true;
							Log.Inf("Skipping {0} commands: {1}->{2}", strSkipTarget, nCurrentIdx, nNewIdx);
						}
					}
				}
			}
			else
			{
				bRetVal = false;
			}

		    return bRetVal;
		}

		/// <summary>
		/// Starts from the saved index and runs until an error, an abort, the end of the list or
		/// COMPLETE. After each command it saves the next index on success, deletes the state file
		/// on error, or saves 0 and raises an abort.
		/// </summary>
		private void Execute()
		{
		    m_clsController.SetOverallProgress(0,null);
			int nStartIdx = LoadNextExecutionStep();
			Log.Msg("Starting Command Execution at Command {0} of {1}", nStartIdx + 1, m_aclsCommands.Count);
            for ( var i = nStartIdx; !HasErrors && !m_clsController.IsAbortRequested() &&  i < m_aclsCommands.Count; i++ )
			{
			    Command clsCommand = m_aclsCommands[i];
			    // This is saved before the reboot runs, so a run resumed afterwards continues with
			    // the following command.
			    if ( clsCommand is CommandWARM_REBOOT || clsCommand is CommandCOLD_REBOOT )
				{
					SaveNextExecutionStep( i + 1 );
				}
			    // Progress counts the commands started, e.g. index 3 of 10 gives 30.
			    m_clsController.SetOverallProgress((i * 100) / m_aclsCommands.Count, clsCommand);
			    ExecRetCode r;
			    try
				{
					Log.Inf("{0}:: {1}",i, clsCommand.ToString());
			        r = clsCommand.Execute();
				}
				catch ( Exception ex )
				{
					Log.Excpt( ex, "Command {0} failed.", clsCommand.ActionLabel );
					r = new ExecRetCode(ExecRetCode.Code.eERROR);
				}
                HasErrors = r.ErrCode == ExecRetCode.Code.eERROR || Log.HasErrors();
                if ( !HasErrors )
				{
					if ( clsCommand is CommandRESTART )
					{
						// Restart the execution
						Log.Inf("Restarting execution" );
						// The loop's i++ turns this into 0, and continue skips the state save
						// below.
						i = -1;
						continue;
					}

				    if ( clsCommand is CommandASK_USER )
					{
						CommandASK_USER clsUserCommand = clsCommand as CommandASK_USER;
						m_strLastQueryResult   = clsUserCommand.GetUserSelection();
						m_astrLastQueryOptions = clsUserCommand.GetOptions();
						Log.Inf("Last query result was: {0}", m_strLastQueryResult);
					}

				    if ( clsCommand is CommandGET_OS )
				    {
				        var clsOsCommand = (CommandGET_OS)clsCommand;
				        this.m_strLastQueryResult   = clsOsCommand.OS;
				        this.m_astrLastQueryOptions = clsOsCommand.GetOptions();
				        Log.Inf("Get_OS result was: {0}", this.m_strLastQueryResult);
				    }

				    if ( clsCommand is CommandSKIP_IF )
					{
						CommandSKIP_IF clsSkipIf = clsCommand as CommandSKIP_IF;
						// A match jumps to the label. A mismatch is accepted only when the
						// condition is one of the last query's options; otherwise the run fails.
						if ( clsSkipIf.GetCondition().Equals(this.m_strLastQueryResult, StringComparison.InvariantCultureIgnoreCase) )
						{
							int nNewIdx;
							if ( SkipTo(i,clsSkipIf.GetSkipLabel(), out nNewIdx) )
							{
								// This is minus one because i++ follows; the switch below then
								// saves nNewIdx as the next step.
								i = nNewIdx - 1;
							}
						}
						else
						{
							if ( m_astrLastQueryOptions == null )
							{
								Log.Inf("No options list specified." );
							}
							else
							{
							    if ( m_astrLastQueryOptions.Any(strOption => clsSkipIf.GetCondition().Equals(strOption, StringComparison.InvariantCultureIgnoreCase)) == false )
								{
									Log.Err("Option {0} not found in options list.", clsSkipIf.GetCondition() );
									// The error stops the run at once, as every other error does.
									r = new ExecRetCode(ExecRetCode.Code.eERROR);
									HasErrors = true;
								}
							}
						}
					}


					if ( clsCommand is CommandSKIP_IF_LARGER_OR_EQUAL )
					{
						CommandSKIP_IF_LARGER_OR_EQUAL clsSkipIf = clsCommand as CommandSKIP_IF_LARGER_OR_EQUAL;
						int nNewIdx;
						if ( SkipTo(i, clsSkipIf.GetSkipCount(), out nNewIdx ) )
						{
							i = nNewIdx - 1;
						}
					}

					if ( clsCommand is CommandRUN_CMD )
					{
						var clsRunCommand = clsCommand as CommandRUN_CMD;
						if ( string.IsNullOrEmpty(clsRunCommand.GetErrCodeString()) == false )
						{
							// Only a non-empty code replaces the last result.
							this.m_strLastQueryResult   = clsRunCommand.GetErrCodeString();
							this.m_astrLastQueryOptions = null;
						}
					}


					if ( clsCommand is CommandCOMPLETE )
					{
						Log.Inf("Commands completed. Exiting loop at {0}/{1}", i, this.m_aclsCommands.Count-1 );
						break;
					}
				}

				switch ( r.ErrCode )
				{
					case ExecRetCode.Code.eSUCCESS:
						SaveNextExecutionStep( i + 1 );
						Log.Inf("    ...Success" );
						break;

					case ExecRetCode.Code.eERROR:
						ClearNextExecutionStep();
						Log.Inf("    ...Error" );
						break;

					case ExecRetCode.Code.eABORT:
						SaveNextExecutionStep( 0 );
						Log.Inf("    ...Abort requested" );
						m_clsController.RequestAbort();
						break;
				}
			}


			if ( m_clsController.IsAbortRequested() )
			{
				Log.Msg("Aborted...");
			}
			else if ( !HasErrors )
			{
				Log.Msg("All commands executed successfully." );
			}
			else
			{
				Log.Msg("Error executing commands." );
				m_clsController.GenericPopup( "ERROR IN COMMANDS!", null);
			}

			// Runs on every way out of the loop, so a saved index only outlives a run that stops
			// before reaching here.
			ClearNextExecutionStep();

            m_clsController.SetOverallProgress(100, null);
		    m_clsController.SignalDone();
		}

		/// <summary>
		/// Checks for the file on the local file system but deletes it through the target.
		/// </summary>
		private void ClearNextExecutionStep()
		{
            if (File.Exists(this.m_clsTarget.GetStateFilePath()))
			{
			    this.m_clsTarget.DeleteFile(this.m_clsTarget.GetStateFilePath());
			}
		}


		private void SaveNextExecutionStep( int nIndex )
		{
			try
			{
                using (var sw = new StreamWriter(this.m_clsTarget.GetStateFilePath()))
				{
					sw.WriteLine( nIndex );
				}
			}
			catch ( Exception e )
			{
				Log.Excpt(e, "Error Saving State");
			}
		}

		/// <summary>
		/// A missing, empty or unparsable file yields 0, so execution starts at the first command.
		/// </summary>
		private int LoadNextExecutionStep()
		{
		    int nRetVal;
			try
			{
			    string strFilePath = this.m_clsTarget.GetStateFilePath();
				if ( File.Exists(strFilePath) )
				{
					using ( var sr = new StreamReader(strFilePath) )
					{
					    var strLine = sr.ReadLine();
						nRetVal = int.Parse(strLine ?? "0");
					}
				}
				else
				{
				    nRetVal = 0;
				}
			}
			catch ( Exception )
			{
				nRetVal = 0;
				return nRetVal;
			}
			
			return nRetVal;
		}

		/// <summary>
		/// Stops any previous run and clears the abort flag and errors, then runs Execute on a new
		/// thread and returns at once.
		/// </summary>
		public void StartExecThread()
		{
			StopExecThread();

		    m_clsController.ResetAbortRequest();
		    HasErrors = false;
			m_clsExecThread = new Thread(this.Execute) {Name = "OSLoader.ExecThread"};

		    m_clsExecThread.Start();
		}

		/// <summary>
		/// Requests an abort and waits up to about one second in 100 ms joins while processing
		/// window messages. If the thread still runs, it is aborted, and then done is signalled.
		/// </summary>
		public void StopExecThread()
		{
		    if ( m_clsExecThread != null )
		    {
                m_clsController.RequestAbort();
		        DateTime dt = DateTime.Now;
		        TimeSpan ts = DateTime.Now - dt;
                while ( ts.TotalMilliseconds < 1000
                        && m_clsExecThread.ThreadState != ThreadState.Stopped
                        && !m_clsExecThread.Join(100) )
                {
                    Application.DoEvents();
                    ts = DateTime.Now - dt;
                }

                if ( m_clsExecThread.ThreadState != ThreadState.Stopped )
                    m_clsExecThread.Abort();

                m_clsController.SignalDone();
		    }
		}

		/// <summary>
		/// Everything from the first ';' on is a comment; the result is trimmed only when a comment
		/// was removed.
		/// </summary>
		private static string StripComment( string strLine )
		{
		    string strRetVal = string.Empty;
			if ( string.IsNullOrEmpty(strLine) == false )
			{
			    int nCommentIdx = strLine.IndexOf(';');
				if ( nCommentIdx >= 0 )
				{
					strRetVal = strLine.Substring(0, nCommentIdx).Trim();
				} 
				else
				{
					strRetVal = strLine;
				}
			}

		    return strRetVal;
		}


		/// <summary>
		/// Splits on commas, trims each field and uses reflection to create OSLoader.Command plus
		/// the first field, e.g. "SKIP_IF, Yes, Label1 ; note" gives CommandSKIP_IF with the fields
		/// SKIP_IF, Yes, Label1. An unknown name makes CreateInstance throw, which is logged and
		/// gives null; a type that is not a Command also gives null.
		/// </summary>
		private Command ProcessLine( string strLine )
		{
		    Command clsRetVal = null;
			try
			{
				strLine = StripComment(strLine.Trim());
				if ( !string.IsNullOrEmpty(strLine) )
				{
				    string[] aParams = strLine.Split(',');
					for ( int i = 0;  i < aParams.Length; i++ )
					{
						aParams[i] = aParams[i].Trim();
					}
					string strCommand = "OSLoader.Command" + aParams[0];
					Type   clsType = Type.GetType(strCommand);
					clsRetVal = Activator.CreateInstance(clsType) as Command;
					if ( clsRetVal != null )
					{
                        // InitParams receives every field, including the command name at index 0.
                        clsRetVal.InitParams( aParams, m_clsController, m_clsTarget);
					}
				}
			}
			catch ( Exception ex )
			{
			    Log.Excpt(ex, "ProcessLine({0})", strLine);
				clsRetVal = null;
			}

		    return clsRetVal;
		}
	}
}
