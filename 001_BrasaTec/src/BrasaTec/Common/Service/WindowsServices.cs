/*
 * Keeps a name-keyed table of the machine's Windows services and refreshes it, either on demand or
 * from a repeating timer whose ticks sweep under a lock on the table. A sweep rebuilds the whole
 * table when the stored service count no longer matches the current one. Otherwise it refreshes
 * every entry, or only matched entries when a non-empty executable list was given, and raises
 * OnChange once if any status changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Timers;

namespace BrasaTec.Common.Service
{
	public class WindowsServices
	{
		public event Action OnChange;

		public readonly Dictionary<string, ServiceControllerX> Services;

		/// <summary>
		/// Count seen at the last full load; starting at 0 makes the first sweep reload unless the
		/// reported count is also 0.
		/// </summary>
		internal int _serviceCount;
		internal Timer _timer;
		internal readonly List<string> _serviceExeList;

		public WindowsServices()
		{
			this._serviceCount = 0;
			this.Services = new Dictionary<string, ServiceControllerX>();
		}

		public WindowsServices(List<string> serviceExeList) : this()
		{
			this._serviceExeList = new List<string>(serviceExeList);
		}


		~WindowsServices()
		{
			if (this._timer != null)
			{
				this._timer.Stop();
				try
				{
					this._timer.Elapsed -= this.OnTimedEvent;
				}
				catch
				{
					// ignored
				}
			}
		}

		public void NotifyStateChanged()
		{
			this.OnChange?.Invoke();
		}

		public void StartUpdateTimer(int interval = 1000)
		{
			// The timer and its handler are created once, so repeated calls only change the
			// interval and restart it without stacking handlers; Interval must be positive or the
			// timer throws.
			if (this._timer == null)
			{
				this._timer = new System.Timers.Timer();
				this._timer.Elapsed += this.OnTimedEvent;
			}

			this._timer.Interval = interval;
			this._timer.AutoReset = true;
			this._timer.Start();
		}

		public void StopUpdateTimer()
		{
			this._timer?.Stop();
		}

		internal void OnTimedEvent(object sender, ElapsedEventArgs e)
		{
			// A tick that overlaps a slow reload or sweep waits for it, so one pool thread at a time
			// clears, fills and enumerates Services.
			lock (this.Services)
			{
				this.UpdateAllServiceStatus();
			}
		}

		public void LoadServices()
		{
			foreach (KeyValuePair<string, ServiceControllerX> service in Services)
			{
				service.Value?.ServiceController?.Dispose();
			}
			Services.Clear();
			System.ServiceProcess.ServiceController[] services = ServiceController.GetServices();
			this._serviceCount = services.Length;
			foreach (ServiceController serviceController in services)
			{
				Services.Add(serviceController.ServiceName, new ServiceControllerX(serviceController, this._serviceExeList));
			}
			NotifyStateChanged();
		}

		public void UpdateServiceStatus(string serviceName)
		{
			Services[serviceName]
				.UpdateStatus();
		}

		public void UpdateAllServiceStatus()
		{
			// LoadServices raises OnChange itself, so returning here avoids a second notification.
			if (this._serviceCount != ServiceUtil.GetServicesCount())
			{
				this.LoadServices();
				return;
			}
			bool changed = false;
			// for our master list, we always update each
			if (this._serviceExeList?.Count > 0)
			{
				foreach (KeyValuePair<string, ServiceControllerX> service in Services.Where(x => x.Value.IsMatchedService))
				{
					// Using |= rather than || keeps every entry's UpdateStatus call running after
					// the first change is found.
					changed |= service.Value.UpdateStatus();
				}

			}
			else
			{
				foreach (KeyValuePair<string, ServiceControllerX> service in Services)
				{
					changed |= service.Value.UpdateStatus();
				}
			}

			if (changed)
			{
				NotifyStateChanged();
			}
		}
	}
}
