using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using BrasaTec.Common.Extension;
using Microsoft.Win32;

namespace BrasaTec.Common.Service
{
	/// <summary>
	/// A service with its last seen status, and whether its program is one of the watched
	/// executables.
	/// </summary>
	public class ServiceControllerX
	{
		public readonly ServiceController ServiceController;
		public readonly bool IsMatchedService;
		public ServiceControllerStatus Status { get; private set; }

		public ServiceControllerX(ServiceController controller, List<string> exeList)
		{
			ServiceController = controller;
			var exeName = Path.GetFileName(GetImagePath(controller.ServiceName));
			IsMatchedService = exeList != null && exeName.Length > 0 && exeList.Any(exe => Path.GetFileName(exe).EqualsI(exeName));
			Status = ReadStatus();
		}

		/// <summary>
		/// Refreshes the status; true when it differs from the last one seen.
		/// </summary>
		public bool UpdateStatus()
		{
			var previous = Status;
			Status = ReadStatus();
			return previous != Status;
		}

		ServiceControllerStatus ReadStatus()
		{
			try
			{
				ServiceController.Refresh();
				return ServiceController.Status;
			}
			catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
			{
				return ServiceControllerStatus.Stopped;
			}
		}

		/// <summary>
		/// The program of the service, from its ImagePath in the registry, without arguments.
		/// </summary>
		static string GetImagePath(string serviceName)
		{
			using var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
			var imagePath = Environment.ExpandEnvironmentVariables(key?.GetValue("ImagePath") as string ?? string.Empty).Trim();
			if (imagePath.StartsWith("\""))
				return imagePath.Substring(1, Math.Max(imagePath.IndexOf('"', 1) - 1, 0));
			var exeEnd = imagePath.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
			return exeEnd < 0 ? imagePath : imagePath.Substring(0, exeEnd + 4);
		}
	}

	public static class ServiceUtil
	{
		public static int GetServicesCount() => ServiceController.GetServices().Length;
	}
}
