/*
 * Appends diagnostic entries to two text files in the TEMP folder, one for errors and one for info
 * traces. Each entry starts with a comma-separated line of short time, short date and message. The
 * error file adds the exception message and stack, and every entry ends with the calling stack
 * frames. All WriteToLog overloads pass through to the two-argument form, and each writer swallows
 * its own exceptions so that logging never throws to the caller.
 */
using System;
using System.IO;
using System.Diagnostics ;
using System.Reflection;

namespace OutlookToFM
{
	public class Helper
	{
		public Helper()
		{
		}
		/// <summary>
		/// Logs the exception under the message "Unknown Exception".
		/// </summary>
		public static void WriteToLog(Exception excep)
		{
			WriteToLog("Unknown Exception",excep);
		}
		/// <summary>
		/// With no exception the entry is marked TRACEERROR instead of EXCEPTION.
		/// </summary>
		public static void WriteToLog(string strMessage)
		{
			
			WriteToLog(strMessage, null);
		}

		public static void WriteToLog(string strMessage,Exception excep)
		{
			try
			{
				string strLogPath = Environment.GetEnvironmentVariable("TEMP") + @"\OUTLOOK2FMErrors.txt";
				// AppendText creates the file if it does not exist and otherwise adds to its end.
				using (StreamWriter sw = File.AppendText(strLogPath))
				{
					// Skipping one frame drops this method itself, so the listing starts at its
					// caller, which for the one-argument overloads is that overload. File, line
					// and column come out empty or zero when no symbol file is present.
					StackTrace objStackTrace = new StackTrace(1, true);
					if (excep!=null)
					{
						sw.WriteLine("EXCEPTION,{0},{1},{2},{3}",DateTime.Now.ToShortTimeString(), DateTime.Now.ToShortDateString(), strMessage, excep.Message);
						sw.WriteLine("===Exception Stack Start===");
						sw.WriteLine(excep.StackTrace);
						sw.WriteLine( "===Exception Stack End===" );
					}
					else
						sw.WriteLine("TRACEERROR,{0},{1},{2}",DateTime.Now.ToShortTimeString(),DateTime.Now.ToShortDateString(), strMessage);

					sw.WriteLine( "===Stack Start===" );
					
					for (int i = 0; i < objStackTrace.FrameCount; i++)
					{
						StackFrame objStackFrame = objStackTrace.GetFrame(i);
						sw.WriteLine( "F[{0}],M[{1}],L[{2}],C[{3}]",
							objStackFrame.GetFileName(),
							objStackFrame.GetMethod().Name,
							objStackFrame.GetFileLineNumber(),
							objStackFrame.GetFileColumnNumber()
							);
					}

					sw.WriteLine( "===Stack End===" );
					sw.WriteLine("");
					sw.Flush();
				}
			}
			catch(Exception exc)
			{
			}
		}
        /// <summary>
        /// Uses the same entry layout as WriteToLog, but with a TRACEINFO header and a separate
        /// file.
        /// </summary>
        public static void WriteInfoLog(string strMessage)
        {
            try
            {
                string strLogPath = Environment.GetEnvironmentVariable("TEMP") + @"\OUTLOOK2FMInfo.txt";
                using (StreamWriter sw = File.AppendText(strLogPath))
                {
                    StackTrace objStackTrace = new StackTrace(1, true);
                    sw.WriteLine("TRACEINFO,{0},{1},{2}",DateTime.Now.ToShortTimeString(),DateTime.Now.ToShortDateString(), strMessage);

                    sw.WriteLine( "===Stack Start===" );
					
                    for (int i = 0; i < objStackTrace.FrameCount; i++)
                    {
                        StackFrame objStackFrame = objStackTrace.GetFrame(i);
                        sw.WriteLine( "F[{0}],M[{1}],L[{2}],C[{3}]",
                            objStackFrame.GetFileName(),
                            objStackFrame.GetMethod().Name,
                            objStackFrame.GetFileLineNumber(),
                            objStackFrame.GetFileColumnNumber()
                            );
                    }

                    sw.WriteLine( "===Stack End===" );
                    sw.WriteLine("");
                    sw.Flush();
                }
            }
            catch(Exception exc)
            {
            }
        }

    }
}
