using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Serilog;

namespace BrasaTec.Common.Processes
{
  /// <summary>
  /// Runs a program, or a command line through cmd /c when no executable is given, optionally
  /// copying trimmed stdout and stderr lines to a writer.
  /// </summary>
  public class Cmd : IDisposable
  {
    private readonly string _exe;
    private readonly string _arguments;
    private readonly StreamWriter _outputStreamWriter;
    private readonly MemoryStream _memorystream;
    /// <summary>
    /// Only the writer built over the internal MemoryStream is closed by Dispose; a writer passed
    /// in stays the caller's.
    /// </summary>
    private readonly bool _ownsWriter;
    private readonly object _writeLock = new();

    public Cmd(string arguments, ref StreamWriter outputStreamWriter)
    {
      _arguments = arguments;
      _outputStreamWriter = outputStreamWriter;
      _ownsWriter = false;
    }

    public Cmd(string exe, string arguments, ref StreamWriter outputStreamWriter)
    {
      _exe = exe;
      _arguments = arguments;
      _outputStreamWriter = outputStreamWriter;
      _ownsWriter = false;
    }

    public Cmd(string exe, string arguments)
    {
      _exe = exe;
      _arguments = arguments;
      _memorystream = new MemoryStream();
      _outputStreamWriter = new StreamWriter(_memorystream) { AutoFlush = true };
      _ownsWriter = true;
    }

    public string GetOutput 
    {
      get 
      {
        if (_memorystream == null)
        {
          return string.Empty;
        }
        // Rewinds the shared stream; the reader is never disposed, as that would close the stream
        // for later reads.
        _memorystream.Position = 0;
        var sr = new StreamReader(_memorystream);
        return sr.ReadToEnd();
      }
    }

    /// <summary>
    /// Splits only on CRLF, so the trailing newline of the last line yields a final empty element.
    /// </summary>
    public string[] GetOutputArray => GetOutput.Split(new[] { "\r\n" }, StringSplitOptions.None);

    public int Run()
    {
      Log.ForContext<Cmd>().Debug("Starting command process for executable {ExecutableName}", _exe ?? "cmd");

      using var process = new Process();
      try
      {
        // Build process start info
        ProcessStartInfo startInfo;
        if (_exe != null)
        {
          startInfo = new ProcessStartInfo(_exe, _arguments);
        }
        else
        {
          // For cmd.exe wrapper, validate for shell-specific characters
          ProcessRun.ValidateShellArguments(_arguments);
          // Arguments are validated before passing through cmd, since /c interprets shell
          // metacharacters.
          startInfo = new ProcessStartInfo("cmd", $"/c {_arguments}");
        }

        startInfo.UseShellExecute = false;
        startInfo.CreateNoWindow = true;

        // Use a completion signal if we need to read output or error
        var outputClosed = new ManualResetEventSlim(false);
        var errorClosed = new ManualResetEventSlim(false);

        // Store handlers in variables for proper cleanup
        DataReceivedEventHandler outputHandler = null;
        DataReceivedEventHandler errorHandler = null;

        if (_outputStreamWriter != null)
        {
          startInfo.RedirectStandardOutput = true;
          startInfo.RedirectStandardError = true;

          outputHandler = (_, args) => HandleOutputData(args, outputClosed);
          errorHandler = (_, args) => HandleOutputData(args, errorClosed);

          process.OutputDataReceived += outputHandler;
          process.ErrorDataReceived += errorHandler;
        }

        process.StartInfo = startInfo;
        process.Start();

        if (_outputStreamWriter != null)
        {
          process.BeginOutputReadLine();
          process.BeginErrorReadLine();
        }

        // WaitForExit has no timeout, so a program that never exits blocks Run forever.
        process.WaitForExit();

        // Wait for output to complete after process exits (if we were reading output)
        if (_outputStreamWriter != null)
        {
          // Exit can be signalled before the last redirected lines arrive; waiting for both
          // end-of-stream events keeps output from being cut off.
          outputClosed.Wait();
          errorClosed.Wait();

          // Clean up event handlers
          process.OutputDataReceived -= outputHandler;
          process.ErrorDataReceived -= errorHandler;
        }

        return process.ExitCode;
      }
      catch (Exception e)
      {
        // -2 is returned for any failure, including a program that could not be started; the
        // log tells it apart from a real exit code of -2.
        Log.ForContext<Cmd>().Warning(e, "Command process for executable {ExecutableName} failed", _exe ?? "cmd");
        return -2;
      }
    }

    internal void HandleOutputData(DataReceivedEventArgs args, ManualResetEventSlim completionEvent)
    {
      try
      {
        // A null line marks the end of that stream and is the only normal way the completion event
        // gets set.
        if (args.Data == null)
        {
          // End of stream
          completionEvent.Set();
          return;
        }

        WriteOutputLine(args.Data);
      }
      catch
      {
        // Setting the event here keeps Run from waiting forever if writing a line fails.
        completionEvent.Set(); // Unblock on exceptions to prevent hangs
      }
    }

    internal void WriteOutputLine(string output)
    {
      try
      {
        if (_outputStreamWriter == null) return;

        // Blank lines and surrounding whitespace are dropped, so the captured output is not a
        // byte-exact copy.
        output = output.Trim();
        if (output.Length > 0)
        {
          // Stdout and stderr callbacks arrive on different threads; the lock keeps their lines
          // from interleaving within a write.
          lock (_writeLock)
          {
            _outputStreamWriter.WriteLine(output);
          }
        }
      }
      catch
      {
        // Stream may be closed if process is being terminated
      }
    }

    public void Dispose()
    {
      if (_outputStreamWriter == null || !_ownsWriter){ return; }

      _outputStreamWriter.Flush();
      _outputStreamWriter.Close();
    }
  }
}
