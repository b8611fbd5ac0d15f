// Stand-in for the parameter provider of the maker's Lornevia.CommonAndInterfaces library, which is
// not to be had: a component's named, typed parameters with attributes, subscriptions and change events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A named value of one type. Its provider learns of every change of the value.</summary>
    public abstract class Parameter
    {
        private object _value;
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

        internal ParameterProvider Provider { get; set; }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public IDictionary<string, object> Attributes
        {
            get { return _attributes; }
        }

        public object BoxedValue
        {
            get { return _value; }
        }

        public void AddAttribute(string name, object value)
        {
            _attributes[name] = value;
        }

        protected void Initialize(string name, string description, object value)
        {
            Name = name;
            Description = description;
            _value = value;
        }

        /// <summary>Converts a value of another type to this parameter's type, or throws.</summary>
        internal abstract object Convert(object value);

        internal void SetBoxedValue(object value)
        {
            if (Equals(_value, value))
            {
                return;
            }
            _value = value;
            if (Provider != null)
            {
                Provider.OnParameterChanged(this);
            }
        }
    }

    public class IntParameter : Parameter
    {
        public IntParameter Initialize(string name, string description, int value)
        {
            Initialize(name, description, (object)value);
            return this;
        }

        public int Value
        {
            get { return (int)BoxedValue; }
            set { SetBoxedValue(value); }
        }

        internal override object Convert(object value)
        {
            return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }

    public class BoolParameter : Parameter
    {
        public BoolParameter Initialize(string name, string description, bool value)
        {
            Initialize(name, description, (object)value);
            return this;
        }

        public bool Value
        {
            get { return (bool)BoxedValue; }
            set { SetBoxedValue(value); }
        }

        public static implicit operator bool(BoolParameter parameter)
        {
            return parameter.Value;
        }

        internal override object Convert(object value)
        {
            string text = value as string;
            if (text != null)
            {
                return text == "1" || (text != "0" && bool.Parse(text));
            }
            return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }

    public class StringParameter : Parameter
    {
        public StringParameter Initialize(string name, string description, string value)
        {
            Initialize(name, description, (object)value);
            return this;
        }

        public string Value
        {
            get { return (string)BoxedValue; }
            set { SetBoxedValue(value); }
        }

        internal override object Convert(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A double kept within its minimum and maximum when set through the provider.</summary>
    public class DoubleParameter : Parameter
    {
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public double Default { get; private set; }

        public DoubleParameter Initialize(string name, string description, double value, double minimum, double maximum, double defaultValue)
        {
            Initialize(name, description, (object)value);
            Minimum = minimum;
            Maximum = maximum;
            Default = defaultValue;
            return this;
        }

        public double Value
        {
            get { return (double)BoxedValue; }
            set { SetBoxedValue(value); }
        }

        public void Set(double value)
        {
            Value = value;
        }

        public static implicit operator double(DoubleParameter parameter)
        {
            return parameter.Value;
        }

        internal override object Convert(object value)
        {
            double converted = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (converted < Minimum || converted > Maximum)
            {
                throw new ArgumentOutOfRangeException(Name, converted, "Outside " + Minimum + " to " + Maximum);
            }
            return converted;
        }
    }

    /// <summary>
    /// Results: 0 done, -1 (RetErr) a value the parameter refuses, -2 (RetBadArgs) an unknown name
    /// or a callback that is not an Action&lt;object, ChangeType&gt;. The by-time calls keep no
    /// history: they read and write the present value.
    /// </summary>
    public class ParameterProvider : IParameterProviderDN
    {
        private const int RetOk = (int)ILorneviaObject.RetCode.RetOk;
        private const int RetErr = (int)ILorneviaObject.RetCode.RetErr;
        private const int RetBadArgs = (int)ILorneviaObject.RetCode.RetBadArgs;

        private class Subscription
        {
            public string Name;
            public Action<object, ChangeType> Callback;
        }

        private readonly List<Parameter> _parameters = new List<Parameter>();
        private readonly Dictionary<int, Subscription> _subscriptions = new Dictionary<int, Subscription>();
        private int _nextCookie = 1;
        private int _enumerationIndex;
        private string _errorInformation = "";

        public event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        public void Add(Parameter parameter)
        {
            parameter.Provider = this;
            _parameters.Add(parameter);
        }

        internal void OnParameterChanged(Parameter parameter)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new ParameterChangedEventArgs(parameter.Name));
            }
            foreach (Subscription subscription in _subscriptions.Values.Where(s => s.Name == parameter.Name).ToList())
            {
                // A subscriber's failure is logged; the value stays set and the others are still told.
                try
                {
                    subscription.Callback(parameter.BoxedValue, ChangeType.Valuechanged);
                }
                catch (Exception ex)
                {
                    MsgLog.LogExMessage("Subscriber to " + parameter.Name + " failed", ex);
                }
            }
        }

        private Parameter Find(string parameterName, out int result)
        {
            Parameter parameter = _parameters.Find(p => p.Name == parameterName);
            result = parameter != null ? RetOk : Fail(RetBadArgs, "No parameter " + parameterName);
            return parameter;
        }

        private int Fail(int result, string information)
        {
            _errorInformation = information;
            return result;
        }

        public void GetParameter_r(string parameterName, out object parameterValue, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            parameterValue = parameter != null ? parameter.BoxedValue : null;
        }

        public void SetParameter_r(string parameterName, object parameterValue, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            if (parameter == null)
            {
                return;
            }
            try
            {
                parameter.SetBoxedValue(parameter.Convert(parameterValue));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                result = Fail(RetErr, parameterName + ": " + ex.Message);
            }
        }

        public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
        {
            GetParameter_r(parameterName, out parameterValue, out result);
        }

        public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
        {
            SetParameter_r(parameterName, parameterValue, out result);
        }

        public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            attribute = null;
            if (parameter != null && !parameter.Attributes.TryGetValue(attributeName, out attribute))
            {
                result = Fail(RetBadArgs, parameterName + " has no attribute " + attributeName);
            }
        }

        public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            if (parameter != null)
            {
                parameter.AddAttribute(attributeName, attributeValue);
            }
        }

        /// <summary>Writes the parameter's description, value and attributes into a ParamStg.</summary>
        public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            ParamStg paramStg = storage as ParamStg;
            if (parameter == null)
            {
                return;
            }
            if (paramStg == null)
            {
                result = Fail(RetBadArgs, "The storage is not a ParamStg");
                return;
            }
            paramStg.SetStrValue("Description", parameter.Description);
            paramStg.SetStrValue("Value", System.Convert.ToString(parameter.BoxedValue, CultureInfo.InvariantCulture));
            foreach (KeyValuePair<string, object> attribute in parameter.Attributes)
            {
                paramStg.SetStrValue(attribute.Key, System.Convert.ToString(attribute.Value, CultureInfo.InvariantCulture));
            }
        }

        public void SubscribeEx_r(string parameterName, object notificationCallback, Int32 cookie, out int result)
        {
            Parameter parameter = Find(parameterName, out result);
            Action<object, ChangeType> callback = notificationCallback as Action<object, ChangeType>;
            if (parameter != null && callback == null)
            {
                result = Fail(RetBadArgs, "The callback is not an Action<object, ChangeType>");
            }
            if (result == RetOk)
            {
                _subscriptions[cookie] = new Subscription { Name = parameterName, Callback = callback };
            }
        }

        public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
        {
            cookie = _nextCookie++;
            SubscribeEx_r(parameterName, notificationCallback, cookie, out result);
            parameterValue = null;
            if (result == RetOk)
            {
                GetParameter_r(parameterName, out parameterValue, out result);
            }
        }

        public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
        {
            Subscription subscription;
            result = _subscriptions.TryGetValue(cookie, out subscription) && subscription.Name == parameterName && _subscriptions.Remove(cookie)
                ? RetOk
                : Fail(RetBadArgs, "No subscription " + cookie + " to " + parameterName);
        }

        public void GetParameterCount_r(out int count, out int result)
        {
            count = _parameters.Count;
            result = RetOk;
        }

        /// <summary>The enumerator runs over the parameter names.</summary>
        public void EnumParameters_r(out object enumerator, out int result)
        {
            enumerator = _parameters.Select(p => p.Name).ToList().GetEnumerator();
            result = RetOk;
        }

        public void GetFirstParameter_r(out string parameterName, out int result)
        {
            _enumerationIndex = 0;
            GetNextParameter_r(out parameterName, out result);
        }

        public void GetNextParameter_r(out string parameterName, out int result)
        {
            bool more = _enumerationIndex < _parameters.Count;
            parameterName = more ? _parameters[_enumerationIndex++].Name : null;
            result = more ? RetOk : Fail(RetBadArgs, "No more parameters");
        }

        public void FindParameter_r(string parameterName, out object parameter, out int result)
        {
            parameter = Find(parameterName, out result);
        }

        public void GetErrorInformation(out string info)
        {
            info = _errorInformation;
        }
    }
}
