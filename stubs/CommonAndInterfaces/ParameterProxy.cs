// Stand-in for the parameter proxies of the maker's Lornevia.CommonAndInterfaces library, which is not
// to be had: local copies of other components' parameters, kept current through the parameter server.
using System;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ProxyBase = Lornevia.CommonAndInterfaces.Utility.ParameterProxy;
using ProxyEvents = Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy
{
    public enum ChangeType
    {
        Valuechanged,
        /// <summary>The parameter is gone, for example because its component left the server.</summary>
        Parameterreset
    }

    public class ValueChangeEventArgs : EventArgs
    {
        public ValueChangeEventArgs(object parameterValue, ChangeType changeType)
        {
            this.parameterValue = parameterValue;
            this.changeType = changeType;
        }

        public readonly object parameterValue;
        public readonly ChangeType changeType;
    }
}

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// One parameter of another component, by its path below the source prefix, e.g.
    /// "OperationControl/PlayState". Subscribing reports the present value as a change; SetValue
    /// keeps a local value until AcceptChanges writes it through the server.
    /// </summary>
    public class ParameterProxy
    {
        public class ValueChangeEventArgs : ProxyEvents.ValueChangeEventArgs
        {
            public ValueChangeEventArgs(object parameterValue, ProxyEvents.ChangeType changeType)
                : base(parameterValue, changeType)
            {
            }
        }

        private string _path;
        private string _fullPath;
        private IParameterServer _server;
        private int _cookie;
        private bool _valid;
        private object _value;
        private object _localValue;
        private bool _changed;

        public event EventHandler<ValueChangeEventArgs> ValueChangeEvent;

        public ParameterProxy Initialize(string path)
        {
            _path = path;
            return this;
        }

        /// <summary>True while subscribed to a parameter that the server has.</summary>
        public bool IsValid()
        {
            return _valid;
        }

        public void AcceptChanges()
        {
            IParameterServerDN server = _server as IParameterServerDN;
            if (!_changed || !_valid || server == null)
            {
                return;
            }
            _changed = false;
            int result;
            server.SetParameterNC_r(_fullPath, _localValue, out result);
            if (result < 0)
            {
                MsgLog.LogWarningMessage("Parameter " + _fullPath + " refused " + _localValue);
            }
        }

        protected object Value
        {
            get { return _changed ? _localValue : _value; }
            set
            {
                _localValue = value;
                _changed = true;
            }
        }

        internal void Subscribe(IParameterServer server, string prefix)
        {
            _server = server;
            _fullPath = prefix + "/" + _path;
            if (server == null)
            {
                return;
            }
            object value;
            int result;
            server.SubscribeEx1_r(_fullPath, new Action<object, ProxyEvents.ChangeType>(OnServerChange), out _cookie, out value, out result);
            _valid = result >= 0;
            if (_valid)
            {
                OnServerChange(value, ProxyEvents.ChangeType.Valuechanged);
            }
        }

        internal void Unsubscribe()
        {
            if (_valid)
            {
                int result;
                _server.CloseSubscriptionEx_r(_fullPath, _cookie, out result);
                _valid = false;
            }
        }

        private void OnServerChange(object value, ProxyEvents.ChangeType changeType)
        {
            _value = value;
            _valid = changeType != ProxyEvents.ChangeType.Parameterreset;
            if (ValueChangeEvent != null)
            {
                ValueChangeEvent(this, new ValueChangeEventArgs(value, changeType));
            }
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    public class StringParameterProxy : ProxyBase
    {
        public string GetValue()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        public void SetValue(string value)
        {
            Value = value;
        }
    }

    public class IntParameterProxy : ProxyBase
    {
        public int GetValue()
        {
            return Convert.ToInt32(Value, CultureInfo.InvariantCulture);
        }

        public void SetValue(int value)
        {
            Value = value;
        }
    }

    public class DoubleParameterProxy : ProxyBase
    {
        public double GetValue()
        {
            return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        }

        public void SetValue(double value)
        {
            Value = value;
        }
    }

    /// <summary>Proxies subscribed, unsubscribed and accepted together under one source prefix.</summary>
    public class ParameterProxySet
    {
        private readonly IParameterServer _server;
        private List<ProxyBase> _parameters = new List<ProxyBase>();
        private string _prefix;

        public ParameterProxySet(IParameterServer server)
        {
            _server = server;
        }

        /// <summary>The proxies, or null once terminated.</summary>
        public IList<ProxyBase> Parameters
        {
            get { return _parameters; }
        }

        public void Add(ProxyBase proxy)
        {
            _parameters.Add(proxy);
            if (_prefix != null)
            {
                proxy.Subscribe(_server, _prefix);
            }
        }

        /// <summary>True while subscribed.</summary>
        public bool IsValid()
        {
            return _prefix != null;
        }

        public void Subscribe(string prefix)
        {
            _prefix = prefix;
            _parameters.ForEach(proxy => proxy.Subscribe(_server, prefix));
        }

        public void Unsubscribe()
        {
            _prefix = null;
            _parameters.ForEach(proxy => proxy.Unsubscribe());
        }

        public void AcceptChanges()
        {
            _parameters.ForEach(proxy => proxy.AcceptChanges());
        }

        public void Terminate()
        {
            Unsubscribe();
            _parameters = null;
        }
    }
}
