// Stand-ins for the host program's services, which are not to be had: plain, each does what lets the
// window manager's code run. The skin, language and active data source each change through a parameter
// of their manager, so that a menu item can set them. HostServices makes them all, registers the
// parameter providers with the parameter server and hands the services out through the integrator.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.DebugManager;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.CommonAndInterfaces.Host
{
    public class HostServices
    {
        public HostServices(string installationRootCatalog)
        {
            ParameterServer = new ParameterServer();
            Integrator = new ComponentIntegrator(installationRootCatalog);

            ParameterProvider operationControl = new ParameterProvider();
            operationControl.Add(new StringParameter().Initialize("MainOperation", "Normal or Replay", "Normal"));
            operationControl.Add(new StringParameter().Initialize("PlayState", "Running or Stopped", "Stopped"));
            operationControl.Add(new IntParameter().Initialize("OperationMode", "Set to Shutdown while the system stops", 0));
            ParameterServer.Register("OperationControl", operationControl);

            ParameterProvider synchroniser = new ParameterProvider();
            synchroniser.Add(new StringParameter().Initialize("PingMode", "Interval, Single step or Maximum", "Interval"));
            synchroniser.Add(new IntParameter().Initialize("Interval", "Milliseconds between pings", 1000));
            ParameterServer.Register("AcousticDeviceSynchroniser", synchroniser);

            TransceiverManager transceiverManager = new TransceiverManager(ParameterServer);
            ParameterServer.Register("TransceiverMgr", transceiverManager);

            SkinManager skinManager = new SkinManager();
            ParameterServer.Register("SkinManager", skinManager);
            LanguageManager languageManager = new LanguageManager();
            ParameterServer.Register("LanguageManager", languageManager);
            DataSourceManager dataSourceManager = new DataSourceManager();
            ParameterServer.Register("DataSourceManager", dataSourceManager);

            foreach (object service in new object[] { ParameterServer, transceiverManager, skinManager, languageManager, dataSourceManager,
                                                      new StatusMessageSink(), new HelpManager(), new DebugManager(ParameterServer), new OnOff() })
            {
                Integrator.AddService(service);
            }
        }

        public ParameterServer ParameterServer { get; private set; }
        public ComponentIntegrator Integrator { get; private set; }
    }

    public class StatusMessageSink : IStatusMessageSink3, IStatusMessageLogger
    {
        public void PostMessage(string message)
        {
            Console.WriteLine(message);
        }
    }

    public class HelpManager : IHelpMgr
    {
        public void ShowHelp(object owner, string helpId)
        {
            MessageBox.Show("Help topic: " + helpId, "Help");
        }
    }

    public class DebugManager : IDebugManager
    {
        private readonly ParameterServer _parameterServer;

        public DebugManager(ParameterServer parameterServer)
        {
            _parameterServer = parameterServer;
        }

        public void ShowComponentsDialog()
        {
            MessageBox.Show(string.Join(Environment.NewLine, _parameterServer.Components), "Components");
        }
    }

    /// <summary>Stopping the system has nothing to wait for here: OnStopped follows at once.</summary>
    public class OnOff : IOnOff
    {
        public event Action OnStopped;

        public void StopSystem()
        {
            if (OnStopped != null)
            {
                OnStopped();
            }
        }
    }

    /// <summary>The skin is "Day" (white background) or "Night" (black), set through the Skin parameter.</summary>
    public class SkinManager : ParameterProvider, ISkinManager, ISkinBase
    {
        private readonly StringParameter _skin = new StringParameter();
        private readonly List<ISkinUser> _users = new List<ISkinUser>();

        public SkinManager()
        {
            Add(_skin.Initialize("Skin", "Day or Night", "Day"));
            ParameterChanged += (sender, args) => _users.ToList().ForEach(user => user.OnSkinChanged(this, EventArgs.Empty));
        }

        public System.Drawing.Color BackgroundColor
        {
            get { return _skin.Value == "Night" ? System.Drawing.Color.Black : System.Drawing.Color.White; }
        }

        public void Advice(ISkinUser skinUser)
        {
            _users.Add(skinUser);
        }
    }

    /// <summary>The Language parameter (a culture name such as "en") sets the user interface culture.</summary>
    public class LanguageManager : ParameterProvider, ILanguageManager
    {
        private readonly StringParameter _language = new StringParameter();
        private readonly List<ILanguageUser> _users = new List<ILanguageUser>();

        public LanguageManager()
        {
            Add(_language.Initialize("Language", "Culture name of the user interface", CultureInfo.CurrentUICulture.Name));
            ParameterChanged += (sender, args) =>
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(_language.Value);
                _users.ToList().ForEach(user => user.OnLanguageChanged(this, EventArgs.Empty));
            };
        }

        public void Advice(ILanguageUser languageUser)
        {
            _users.Add(languageUser);
        }
    }

    /// <summary>
    /// The ActiveDataSource parameter names the source: "Local", or another application's unique name.
    /// </summary>
    public class DataSourceManager : ParameterProvider, IDataSourceManager
    {
        private class RemoteApplication : IRemoteApplication
        {
            public string UniqueName { get; set; }
        }

        private readonly StringParameter _activeDataSource = new StringParameter();
        private readonly List<IDataSourceObserver> _observers = new List<IDataSourceObserver>();

        public DataSourceManager()
        {
            Add(_activeDataSource.Initialize("ActiveDataSource", "Local, or the unique name of a remote application", "Local"));
            ParameterChanged += (sender, args) => _observers.ToList().ForEach(observer => observer.NotifyActiveSourceChanged(_activeDataSource.Value));
        }

        public object ActiveDataSource
        {
            get { return _activeDataSource.Value == "Local" ? (object)"Local" : new RemoteApplication { UniqueName = _activeDataSource.Value }; }
        }

        public void AddDataSourceObserver(IDataSourceObserver observer)
        {
            _observers.Add(observer);
        }
    }
}
