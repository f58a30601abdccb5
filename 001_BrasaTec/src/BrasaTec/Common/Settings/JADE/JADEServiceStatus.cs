/*
 * Tracks whether a Windows service named after the server node exists and what state it is in,
 * caching the answer for one second. Update derives the name, reuses or replaces a
 * ServiceController, reads its status, and records the outcome through the Installed setter, which
 * stamps the time. Installed and Controller rerun Update once that stamp is more than a second
 * old, and Status reads through Installed. Any failure in Update leaves no controller, a Stopped
 * status and Installed false.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using BrasaTec.Common.Extension;

namespace BrasaTec.Common.Settings.JADE
{
    public class JADEServiceStatus
    {
        /// <summary>
        /// Update builds its controllers through this factory; because it is a static delegate, it
        /// can be replaced to supply controllers from somewhere else.
        /// </summary>
        internal static Func<string, ServiceController> CreateServiceControllerOperation = name => new ServiceController(name);
        
        internal DateTime _updated;
        internal bool _installed;
        internal ServiceController _controller;
        internal ServiceControllerStatus _status;
        
        internal static readonly JADEServiceStatus _instance;
        /// <summary>
        /// The shared instance is built on first use of the type, and its constructor already reads
        /// Server.Instance and queries the service.
        /// </summary>
        static JADEServiceStatus() {
            _instance = new JADEServiceStatus();
        }
        public static JADEServiceStatus Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so Name is already set when the
        /// constructor calls Update; Update also recomputes it on every call.
        /// </summary>
        public string Name = Server.Instance.NodeName.StripToLetterOrDigit();

        public JADEServiceStatus()
        {
            Update();
        }

        /// <summary>
        /// Install and Uninstall only refresh the cached state; neither one changes the service.
        /// </summary>
        public void Uninstall()
        {
            Update();
        }

        public void Install()
        {
            Update();
        }

        /// <summary>
        /// Refresh the service name from the server node name
        /// </summary>
        public void UpdateName()
        {
            Name = Server.Instance.NodeName.StripToLetterOrDigit();
        }

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Whether the service is running
        /// </summary>
        public bool StatusIsRunning
        {
            get
            {
                return Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// Service name of the current controller
        /// </summary>
        public string ServiceName
        {
            get
            {
                if (_controller != null)
                {
                    return _controller.ServiceName;
                }
                return "";
            }
        }
        
        /// <summary>
        /// Check whether we have a service name
        /// </summary>
        internal bool HasName
        {
            get
            {
                return !string.IsNullOrEmpty(Name);
            }
        }

        /// <summary>
        /// Return ServiceController using short lived cache
        /// </summary>
        public ServiceController Controller
        {
            get
            {
                // Update ends by setting Installed, which stamps _updated, so through this getter
                // and Installed the service is queried at most about once a second.
                if (DateTime.Now.Subtract(_updated) > TimeSpan.FromSeconds(1.0))
                {
                    Update();
                }

                return _controller;
            }
        }

        /// <summary>
        /// Status of the service, stopped when not installed
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    // Reading Installed can itself run Update; any exception thrown there yields
                    // Stopped, and so does a service that is not installed.
                    if (Installed)
                    {
                        return _status;
                    }
                }
                catch (Exception)
                {
                    return ServiceControllerStatus.Stopped;
                }

                return ServiceControllerStatus.Stopped;
            }
        }
        #endregion

        internal void Update()
        {
            bool ok = false;

            try {
                UpdateName();
                if (HasName) {
                    // The name comparison ignores case, so a name that differs only in case keeps
                    // the existing controller and just refreshes it; otherwise the old controller
                    // is disposed before it is replaced.
                    if (_controller == null || !string.Equals(_controller.ServiceName, Name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (_controller != null) {
                            _controller.Dispose();
                        }

                        _controller = CreateServiceControllerOperation(Name);
                    }
                    else
                    {
                        _controller.Refresh();
                    }

                    // Reading Status is where a missing service shows up, as an
                    // InvalidOperationException from ServiceController, which leaves ok false.
                    _status = _controller.Status;
                    ok = true;
                }
            }
            catch (InvalidOperationException)
            {
                ok = false;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                ok = false;
            }
            catch
            {
                ok = false;
            }
            finally
            {
                // An empty name also reaches this point with ok false, so having no name counts as
                // not installed.
                if (!ok)
                {
                    if (_controller != null) {
                        _controller.Dispose();
                    }

                    _controller = null;
                    _status = ServiceControllerStatus.Stopped;
                }

                // Failures are stamped too, so a missing service is not checked again for another
                // second.
                Installed = ok;
            }
        }

        /// <summary>
        /// Force an update
        /// </summary>
        public void UpdateForce()
        {
            Update();
        }

        /// <summary>
        /// Updates and returns installed property
        /// </summary>
        public bool Installed
        {
            get
            {
                if (DateTime.Now.Subtract(_updated) > TimeSpan.FromSeconds(1.0))
                {
                    Update();
                }

                return _installed;
            }

            internal set
            {
                _updated = DateTime.Now;
                _installed = value;
            }
        }
    }
}
