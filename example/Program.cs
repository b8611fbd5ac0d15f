using System;
using System.IO;
using System.Windows;
using System.Xml;
using Lornevia.CommonAndInterfaces.Host;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.ScreenManagement.WindowManager.Example
{
    /// <summary>
    /// The host's part: creates the host's services (stand-ins) and the window manager, and runs its
    /// lifecycle with Config.xml and the saved user state, else the default state. The state is saved
    /// when the components are shut down or the frame is closed, whichever comes first.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string root = ApplicationProperties.ApplicationRootPath;
            string userStatePath = Path.Combine(root, "UserState.xml");

            Application application = new Application();
            HostServices host = new HostServices(root);

            MainFrame frame = new MainFrame();
            IComponentRunControl runControl = frame;
            ((IComponentInfo)frame).Name = "WindowManager";
            host.ParameterServer.Register("WindowManager", frame);

            XmlDocument configuration = new XmlDocument();
            configuration.Load(Path.Combine(root, "Config.xml"));
            runControl.LoadConfiguration(new ParamStg(configuration));
            runControl.AcquireServices(host.Integrator);

            bool saved = File.Exists(userStatePath);
            XmlDocument state = new XmlDocument();
            state.Load(saved ? userStatePath : Path.Combine(root, "DefaultState.xml"));
            int result;
            frame.LoadState_r(new ParamStg(state), saved ? 0 : 1, null, out result);

            // The top bar's close button shuts the components down and then the application, which
            // closes the frame too; the title bar's close button and Alt+F4 only close the frame.
            // Either way the state is saved, and the window manager stopped and released, once.
            bool shutDown = false;
            void ShutDown(object sender, EventArgs e)
            {
                if (shutDown)
                {
                    return;
                }
                shutDown = true;
                frame.SaveState_r(new ParamStg(state), 0, null, out result);
                state.Save(userStatePath);
                runControl.Stop();
                runControl.ReleaseServices();
                host.ParameterServer.Unregister("WindowManager");
            }
            host.Integrator.ShuttingDown += ShutDown;
            frame.Closing += ShutDown;

            runControl.Start();
            application.Run();
        }
    }
}
