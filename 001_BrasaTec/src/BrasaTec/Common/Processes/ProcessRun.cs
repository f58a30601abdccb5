using System;

namespace BrasaTec.Common.Processes
{
	public static class ProcessRun
	{
		/// <summary>
		/// Throws ArgumentException when the arguments hold what cmd /c reads as shell syntax:
		/// command separators, pipes, redirection, escapes, variables or line breaks.
		/// </summary>
		public static string ValidateShellArguments(string arguments)
		{
			var index = (arguments ?? string.Empty).IndexOfAny(new[] { '&', '|', '<', '>', '^', '%', '\r', '\n' });
			if (index >= 0)
				throw new ArgumentException($"Shell character '{arguments[index]}' at position {index} is not allowed", nameof(arguments));
			return arguments;
		}
	}
}
