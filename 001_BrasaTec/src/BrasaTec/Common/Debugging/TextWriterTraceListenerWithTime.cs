using System.Diagnostics;

namespace BrasaTec.Common.Debugging
{
	/// <summary>
	/// A TextWriterTraceListener whose lines start with DebugHooks' timestamp. Each line is flushed
	/// at once, so a crash log is on disk before the process ends.
	/// </summary>
	public class TextWriterTraceListenerWithTime : TextWriterTraceListener
	{
		public TextWriterTraceListenerWithTime(string path) : base(path)
		{
		}

		public override void WriteLine(string message)
		{
			base.WriteLine(DebugHooks.GetNowTimeStamp + " " + message);
			Flush();
		}
	}
}
