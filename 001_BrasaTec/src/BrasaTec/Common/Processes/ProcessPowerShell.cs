/*
 * Runs a PowerShell script in a separate powershell.exe process and reports its exit code, or -1
 * plus the exception text. The script is passed Base64-encoded, so quotes and spaces in it do not
 * have to be escaped on the command line.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace BrasaTec.Common.Processes
{
    public static class ProcessPowerShell
    {
        public static string GetEncodedCommand( string command )
        {
            // -EncodedCommand expects Base64 of UTF-16LE bytes, which Encoding.Unicode supplies:
            // "ls" becomes bytes 6C 00 73 00 and then "bABzAA==".
            return Convert.ToBase64String( Encoding.Unicode.GetBytes( command ) );
        }

        public static int ExecuteScript( string script , out string exception , int timeout = 0 , bool modal = true )
        {
            exception = "";
            Process process = null;
            try
            {
                string encodedCommand = GetEncodedCommand( script );
                process = new Process
                {
                    StartInfo =
                    {
                        FileName = "powershell.exe" ,
                        Arguments = "-EncodedCommand " + encodedCommand
                    }
                };
                process.Start();
                // Non-modal runs return 0 as soon as the process has started, without waiting, so
                // the script's real result is not known.
                if ( ! modal )
                    return 0;
                if ( timeout <= 0 )
                    process.WaitForExit();
                else
                    process.WaitForExit( timeout );
                // If a timed wait ends before the process exits, reading ExitCode throws, and the
                // catch turns that into -1.
                return process.ExitCode;
            }
            catch ( Exception x )
            {
                exception = $"{x}";
                return -1;
            }
            finally
            {
                // Close releases the Process handle only; a process still running, as in the
                // non-modal case, keeps running.
                process?.Close();
            }
        }
    }
}
