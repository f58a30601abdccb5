/*
 * Detects the Mono runtime by whether the Mono.Runtime type resolves.
 */
using System;

namespace BrasaTec.Common.Machine
{
	public static class Arch
	{
		public static bool IsRunningOnMono => Type.GetType("Mono.Runtime") != null;
	}
}
