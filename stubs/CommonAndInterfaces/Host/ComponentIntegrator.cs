// Stand-in for the host program's component integrator, which is not to be had: it hands out the host's
// services by interface, tells where the program is installed and shuts the components down through
// the host's own handler.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;

namespace Lornevia.CommonAndInterfaces.Host
{
    public class ComponentIntegrator : IServiceProvider, IComponentContainer, IInstallationInfo2, IComponentIntegrator
    {
        private readonly List<object> _services = new List<object>();

        public ComponentIntegrator(string installationRootCatalog)
        {
            InstallationRootCatalog = installationRootCatalog;
            ApplicationDataRootCatalog = "";
        }

        /// <summary>Raised by ShutdownComponents: the host stops its components here.</summary>
        public event EventHandler ShuttingDown;

        public string InstallationRootCatalog { get; private set; }

        /// <summary>"" while the host sets none.</summary>
        public string ApplicationDataRootCatalog { get; set; }

        public void AddService(object service)
        {
            _services.Add(service);
        }

        /// <summary>The integrator itself, else the first service that implements the type, else null.</summary>
        public object GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(this) ? this : _services.Find(serviceType.IsInstanceOfType);
        }

        public void ShutdownComponents()
        {
            if (ShuttingDown != null)
            {
                ShuttingDown(this, EventArgs.Empty);
            }
        }
    }
}
