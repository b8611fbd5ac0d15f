// Stand-in for the host program's parameter server, which is not to be had: it serves the parameters
// of the components registered with it, by path "<Source>/<Component>/<Parameter>". Every source
// prefix ("Local" or another data source's name) reaches the components of this one program.
// Notifications reach the subscribers on the thread that changed the value.
using System;
using System.Collections.Generic;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy;

namespace Lornevia.CommonAndInterfaces.Host
{
    public class ParameterServer : IParameterServerDN
    {
        private class Subscription
        {
            public string Component;
            public string Name;
            public int ProviderCookie;
            public Action<object, ChangeType> Callback;
        }

        private readonly Dictionary<string, IParameterProviderDN> _providers = new Dictionary<string, IParameterProviderDN>();
        private readonly Dictionary<int, Subscription> _subscriptions = new Dictionary<int, Subscription>();
        private int _nextCookie = 1;

        public IEnumerable<string> Components
        {
            get { return _providers.Keys; }
        }

        public void Register(string component, IParameterProviderDN provider)
        {
            _providers[component] = provider;
        }

        /// <summary>Takes the component away; its subscribers are told that its parameters are reset.</summary>
        public void Unregister(string component)
        {
            IParameterProviderDN provider;
            if (!_providers.TryGetValue(component, out provider))
            {
                return;
            }
            _providers.Remove(component);
            foreach (KeyValuePair<int, Subscription> entry in _subscriptions.Where(s => s.Value.Component == component).ToList())
            {
                int result;
                provider.CloseSubscriptionEx_r(entry.Value.Name, entry.Value.ProviderCookie, out result);
                _subscriptions.Remove(entry.Key);
                entry.Value.Callback(null, ChangeType.Parameterreset);
            }
        }

        private IParameterProviderDN Resolve(string parameterPath, out string component, out string name, out int result)
        {
            string[] parts = (parameterPath ?? "").Split(new[] { '/' }, 3);
            component = parts.Length == 3 ? parts[1] : null;
            name = parts.Length == 3 ? parts[2] : null;
            IParameterProviderDN provider = null;
            bool found = component != null && _providers.TryGetValue(component, out provider);
            result = found ? (int)ILorneviaObject.RetCode.RetOk : (int)ILorneviaObject.RetCode.RetBadArgs;
            return provider;
        }

        public void GetParameter_r(string parameterPath, out object parameterValue, out int result)
        {
            string component, name;
            IParameterProviderDN provider = Resolve(parameterPath, out component, out name, out result);
            parameterValue = null;
            if (provider != null)
            {
                provider.GetParameter_r(name, out parameterValue, out result);
            }
        }

        public void SetParameterNC_r(string parameterPath, object parameterValue, out int result)
        {
            string component, name;
            IParameterProviderDN provider = Resolve(parameterPath, out component, out name, out result);
            if (provider != null)
            {
                provider.SetParameter_r(name, parameterValue, out result);
            }
        }

        public void SubscribeEx1_r(string parameterPath, object notificationCallback, out int cookie, out object parameterValue, out int result)
        {
            string component, name;
            IParameterProviderDN provider = Resolve(parameterPath, out component, out name, out result);
            cookie = -1;
            parameterValue = null;
            if (provider == null)
            {
                return;
            }
            int providerCookie;
            provider.SubscribeEx1_r(name, notificationCallback, out providerCookie, out parameterValue, out result);
            if (result >= 0)
            {
                cookie = _nextCookie++;
                _subscriptions[cookie] = new Subscription
                {
                    Component = component,
                    Name = name,
                    ProviderCookie = providerCookie,
                    Callback = (Action<object, ChangeType>)notificationCallback
                };
            }
        }

        public void CloseSubscriptionEx_r(string parameterPath, int cookie, out int result)
        {
            Subscription subscription;
            result = (int)ILorneviaObject.RetCode.RetBadArgs;
            if (_subscriptions.TryGetValue(cookie, out subscription) && _providers.ContainsKey(subscription.Component))
            {
                _subscriptions.Remove(cookie);
                _providers[subscription.Component].CloseSubscriptionEx_r(subscription.Name, subscription.ProviderCookie, out result);
            }
        }
    }
}
