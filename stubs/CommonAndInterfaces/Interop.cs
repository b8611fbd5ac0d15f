// Stand-in for the interop interfaces of the maker's Lornevia.CommonAndInterfaces library, which is
// not to be had: plain declarations of the members that the window manager calls or implements.
using System;

namespace Lornevia.CommonAndInterfaces.Interop
{
    public interface ILorneviaObject
    {
        public enum RetCode
        {
            RetOk = 0,
            RetErr = -1,
            RetBadArgs = -2
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Object
{
    public interface IObjectRunControl
    {
        void LoadConfiguration(object configuration);
        void AcquireServices(IServiceProvider pUnkRunContext);
        void Start();
        void Stop();
        void ReleaseServices();
    }

    public interface IObjectInfo
    {
        string CLSID { get; }
        string Description { get; set; }
        void EnumSubObjects(out object ppIUnkEnum);
        int ID { get; set; }
        object MetaObject { get; }
        string Name { get; set; }
        object Owner { get; }
        int SubObjectsCount { get; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
    /// <summary>Flag bits of a persist call. Bit 1 (value 1) marks a default-state load.</summary>
    [Flags]
    public enum State
    {
        CLONE = 2
    }

    public interface IPersistStateDN
    {
        void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result);
        void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result);
    }

    public interface IPersistState
    {
        void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum);
        void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    /// <summary>
    /// A component's parameters by name. A result below 0 is an error. A notification callback is
    /// an Action&lt;object, ChangeType&gt; that receives the new value.
    /// </summary>
    public interface IParameterProviderDN
    {
        void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result);
        void SerializeParameterInfo_r(string parameterName, object storage, out int result);
        void GetParameter_r(string parameterName, out object parameterValue, out int result);
        void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result);
        void GetNextParameter_r(out string parameterName, out int result);
        void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result);
        void CloseSubscriptionEx_r(string parameterName, int cookie, out int result);
        void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result);
        void GetParameterCount_r(out int count, out int result);
        void EnumParameters_r(out object enumerator, out int result);
        void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result);
        void FindParameter_r(string parameterName, out object parameter, out int result);
        void SetParameter_r(string parameterName, object parameterValue, out int result);
        void SubscribeEx_r(string parameterName, object notificationCallback, Int32 cookie, out int result);
        void GetFirstParameter_r(out string parameterName, out int result);
        void GetErrorInformation(out string info);
    }

    /// <summary>
    /// The parameters of all components by path "&lt;Source&gt;/&lt;Component&gt;/&lt;Parameter&gt;".
    /// </summary>
    public interface IParameterServer
    {
        void GetParameter_r(string parameterPath, out object parameterValue, out int result);
        void SubscribeEx1_r(string parameterPath, object notificationCallback, out int cookie, out object parameterValue, out int result);
        void CloseSubscriptionEx_r(string parameterPath, int cookie, out int result);
    }

    public interface IParameterServerDN : IParameterServer
    {
        void SetParameterNC_r(string parameterPath, object parameterValue, out int result);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
    public interface IComponentContainer
    {
        void ShutdownComponents();
    }

    public interface IComponentIntegrator
    {
    }

    public interface IInstallationInfo2
    {
        string ApplicationDataRootCatalog { get; }
        string InstallationRootCatalog { get; }
    }

    public interface IOnOff
    {
        event Action OnStopped;
        void StopSystem();
    }

    public enum OperationMode
    {
        Shutdown
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
    public interface IStructuredParameterStorage2
    {
        /// <summary>Returns the child key, or null when there is none.</summary>
        IStructuredParameterStorage2 OpenKey(string keyName);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
    public interface IDataSourceObserver
    {
        void NotifyActiveSourceChanged(string bstrServerApplication);
    }

    public interface IDataSourceManager
    {
        void AddDataSourceObserver(IDataSourceObserver observer);
        object ActiveDataSource { get; }
    }

    public interface IRemoteApplication
    {
        string UniqueName { get; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    public interface IStatusMessageSink3
    {
        void PostMessage(string message);
    }

    public interface IStatusMessageLogger
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.DebugManager
{
    public interface IDebugManager
    {
        void ShowComponentsDialog();
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.HelpManagement
{
    public interface IHelpMgr
    {
        void ShowHelp(object owner, string helpId);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.TransceiverManagement
{
    /// <summary>The service object is also an IParameterProviderDN with the replay parameters.</summary>
    public interface ITransceiverManager
    {
    }
}
