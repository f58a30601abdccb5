/*
 * Sets up crash handling and file logging for a Windows Forms process, shared through one static
 * instance. The constructor reads the file version and creates the log folder and a debug
 * listener. Setup then attaches handlers that write exception trees to that listener.
 * TraceWriteLine output is written only when a ".trace" file sits beside the assembly, and its
 * listener is created on first use. SetupLogging must run after SetupLogDirectory, because it
 * builds the Serilog file path from LogsPath, and the Log* methods write to whatever Serilog
 * logger is current.
 */
using BrasaTec.Common.Extension;
using Serilog;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace BrasaTec.Common.Debugging
{
    public class DebugHooks
    {
        internal static readonly DebugHooks _instance = new DebugHooks();
        public static DebugHooks Instance { get { return _instance; } }
        internal string _traceFilePath = string.Empty;
        internal string _debugFilePath = string.Empty;
        /// <summary>
        /// Stays empty if the version lookup throws or the assembly has no file version, so crash
        /// reports then print "Version: " with nothing after it.
        /// </summary>
        internal readonly string _fileVersion = string.Empty;
        public string LogsPath { get;internal set; } = string.Empty;

        public DebugHooks()
        {
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                _fileVersion = versionInfo.FileVersion ?? string.Empty;
            }
            catch (Exception) { }
            // Runs with the default argument, so the logs folder starts under the application
            // directory until SetupLogDirectory is called again with true.
            SetupLogDirectory();
        }

        ~DebugHooks()
        {
            // Closes and flushes the static Serilog logger, which also affects any other code
            // logging through Serilog.Log.
            FinializeLogging();
        }

        internal static bool TraceEnabled
        {
            get
            {
                // The listener is created lazily here, after the trace file path has been set by
                // SetupLogDirectory.
                if (!Instance._traceEnabled)
                    return false;
                if (Instance._traceListener == null)
                    Instance._traceListener =
                        new TextWriterTraceListenerWithTime(Instance._traceFilePath)
                        {
                            TraceOutputOptions = TraceOptions.None,
                            Filter = new EventTypeFilter(SourceLevels.All)
                        };
                return Instance._traceListener != null;
            }
        }
        internal bool _traceEnabled;

        internal bool _setupDone;
        public bool DebugState { get; internal set; }

        [SecurityPermission(SecurityAction.Demand, ControlAppDomain = true)]
        public void Setup()
        {
            // The flag keeps a second call from attaching each handler again, which would report
            // every exception twice.
            if (!_setupDone)
            {
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.ThreadException += Application_ThreadException;
                _setupDone = true;
            }
        }

        internal TextWriterTraceListenerWithTime _debugTraceListener;
        internal TextWriterTraceListenerWithTime _traceListener;

        public static void TraceWriteLine(string line)
        {
            if (!TraceEnabled) return;
            if (Instance._traceListener == null)
                return;
            Instance._traceListener.WriteLine(line);
            Instance._traceListener.Flush();
        }

        internal static bool CanShowFatalErrorDialog()
        {
            try
            {
                // Any exception from the check is treated as a non-interactive session.
                return Environment.UserInteractive && SystemInformation.UserInteractive;
            }
            catch
            {
                return false;
            }
        }

        public static void TraceWriteLine(System.Reflection.MethodBase method, string line)
        {
            if (!TraceEnabled) return;
            // Builds a "Type.Method " prefix, so a method Run on class Worker gives "Worker.Run
            // message". Without a ReflectedType it gives "Run message", and a null method leaves
            // the line unchanged.
            var methodNamespace = "";
            if (method != null)
            {
                if (method.ReflectedType != null)
                    methodNamespace = method.ReflectedType.Name + ".";
                var methodName = method.Name;
                methodNamespace += methodName + " ";
            }
            TraceWriteLine(methodNamespace + line);
        }

        internal static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Instance.DebugState = true;
            var exception = (Exception)e.ExceptionObject;
            // Removes a fixed path prefix from the exception tree text so the report shows shorter
            // relative paths.
            var debugInfo = exception.ExceptionTree().Replace("S:\\GitLab\\CSharp\\", string.Empty);
            if (Instance._debugTraceListener != null)
            {
                Instance._debugTraceListener.WriteLine("Unhandled Exception");
                Instance._debugTraceListener.WriteLine("Version: " + Instance._fileVersion);
                Instance._debugTraceListener.WriteLine(debugInfo);
            }
            var msg = "Unhandled Exception\r\nVersion: " + Instance._fileVersion +
                      "\r\nWhoops! Please contact support (support@vendor.example) with the following information:\r\n" +
                      debugInfo;
            // Blocks until the user closes the dialog, and only then is the process ended.
            System.Windows.Forms.MessageBox.Show(msg, @"Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
             // FailFast ends the process at once without running finally blocks or finalizers, so
             // the debug listener is not flushed here.
             Environment.FailFast(msg, exception);
        }

        internal static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Instance.DebugState = true;
            var debugInfo = e.Exception.ExceptionTree().Replace("S:\\GitLab\\CSharp\\", string.Empty);
            if (Instance._debugTraceListener != null)
            {
                Instance._debugTraceListener.WriteLine("Version: " + Instance._fileVersion);
                Instance._debugTraceListener.WriteLine(debugInfo);
            }
            // Goes back to false because UI-thread exceptions handled here do not end the process,
            // unlike the domain handler.
            Instance.DebugState = false;
        }

        public static string GetNowTimeStamp
        {
            get
            {
                var nowTime = DateTime.Now;
                // Each part is zero-padded, so month 3 becomes "03" and millisecond 7 becomes
                // "007", giving a fixed-width sortable stamp.
                var timeStamp =
                    $"{nowTime.Year}/{nowTime.Month.ToString().PadLeft(2, '0')}/{nowTime.Day.ToString().PadLeft(2, '0')}" +
                    $" {nowTime.Hour.ToString().PadLeft(2, '0')}:{nowTime.Minute.ToString().PadLeft(2, '0')}" +
                    $":{nowTime.Second.ToString().PadLeft(2, '0')}.{nowTime.Millisecond.ToString().PadLeft(3, '0')}";
                return timeStamp;
            }
        }

        public void SetupLogDirectory(bool useBrasaTecAppData = false)
        {
            var hashPostfix = "";
            string appDataPath = "";
            if (useBrasaTecAppData)
            {
                appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).GetChildPath("BrasaTec").GetChildPath("logs");
                // Adds "-" plus the first ten characters of the hashed, lowercased application
                // directory. Installs in different folders then write to distinct files in the
                // shared logs folder.
                hashPostfix = "-" + IoUtil.GetApplicationDirectory.ToLowerI().SHA256String().Substring(0, 10);
            }
            if (appDataPath.Length <= 0)
                appDataPath = IoUtil.GetApplicationDirectory.GetChildPath("logs");
            if (!appDataPath.CheckExistsDirectory())
            {
                appDataPath.CreateDirectory(); //make sure directory exists
            }
            LogsPath = appDataPath;
            var appname = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // For an executable named App this gives App.log and App-trace.log, or
            // App-<postfix>.log when the postfix is set.
            _debugFilePath = appDataPath.GetChildPath(appname + hashPostfix + ".log");
            _traceFilePath = appDataPath.GetChildPath(appname + hashPostfix + "-trace.log");
            // A listener from an earlier call releases its file before it is replaced.
            _debugTraceListener?.Dispose();
            _debugTraceListener = new TextWriterTraceListenerWithTime(_debugFilePath)
            {
                TraceOutputOptions = TraceOptions.Callstack,
                Filter = new EventTypeFilter(SourceLevels.All)
            };
            // Tracing is switched on only by the presence of the assembly path with its extension
            // changed to ".trace", checked once per call.
            _traceEnabled = Path.ChangeExtension(IoUtil.AssemblyPath, ".trace").CheckExistsFile();
        }

        public void FinializeLogging()
        {
            // Errors are swallowed because this also runs from the finalizer, where an exception
            // would be fatal.
            try { Serilog.Log.CloseAndFlush(); } catch { }
        }

        public void SetupLogging()
        {
            // Depends on LogsPath, which is empty until SetupLogDirectory has run.
            var filepath = Path.Combine(LogsPath, "BrasaTec.NET.log");
            Serilog.Log.Logger
                = new Serilog.LoggerConfiguration()
                .MinimumLevel
                .Information()
                .WriteTo.File(
                    filepath,
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate:
                    "{Timestamp:yyyy/MM/dd HH:mm:ss.fff} [{Level:u3}] {SourceContext} {Message:lj} {Properties:j}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10 * 1024 * 1024,
                    shared: true,
                    rollingInterval: Serilog.RollingInterval.Infinite,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 31)
                .CreateLogger();

            Serilog.Log.ForContext<DebugHooks>().Debug("Configured Serilog file output at {FilePath}", filepath);
        }

        public void LogVerbose(string message, Exception exception = null)
        {
            // The message is passed to Serilog as a message template, so braces in it are read as
            // placeholders. With the Information minimum set in SetupLogging, these Verbose events
            // are dropped.
            if (exception == null)
                Serilog.Log.Verbose(message);
            else
                Serilog.Log.Verbose(exception, message);
        }
        public void LogDebug(string message, Exception exception = null)
        {
            // Under the configuration set by SetupLogging, these Debug events fall below the
            // Information minimum and are not written.
            if (exception == null)
                Serilog.Log.Debug(message);
            else
                Serilog.Log.Debug(exception, message);
        }

        public void LogInformation(string message, Exception exception = null)
        {
            if (exception == null)
                Serilog.Log.Information(message);
            else
                Serilog.Log.Information(exception, message);
        }

        public void LogWarning(string message, Exception exception = null)
        {
            if (exception == null)
                Serilog.Log.Warning(message);
            else
                Serilog.Log.Warning(exception, message);
        }

        public void LogError(string message, Exception exception = null)
        {
            if (exception == null)
                Serilog.Log.Error(message);
            else
                Serilog.Log.Error(exception, message);

        }

        public void LogFatal(string message, Exception exception = null)
        {
            if (exception == null)
                Serilog.Log.Fatal(message);
            else
                Serilog.Log.Fatal(exception, message);
        }
    }
}
