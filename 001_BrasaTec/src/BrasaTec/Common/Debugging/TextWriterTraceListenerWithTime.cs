using System.Diagnostics;

namespace BrasaTec.Common.Debugging
{
	/// <summary>
	/// A TextWriterTraceListener whose lines start with DebugHooks' timestamp.
	/// </summary>
	public class TextWriterTraceListenerWithTime : TextWriterTraceListener
	{
		public TextWriterTraceListenerWithTime(string path) : base(path)
		{
		}

		public override void WriteLine(string message)
		{
			base.WriteLine(DebugHooks.GetNowTimeStamp + " " + message);
		}
	}
}
