// Stand-in for the maker's parameter storage (Lornevia.CommonAndInterfaces.Utility.ParamStg), which is
// not to be had: a hierarchical storage over XML. Keys are elements, values are attributes of their key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public interface IParamStg
    {
        double GetDoubleValue(string name, double defaultValue);
        void SetDoubleValue(string name, double value);
    }

    /// <summary>
    /// Reads and writes values of the current key. EnterKey and LeaveKey move the current key
    /// relative to itself; a missing value gives the default passed in.
    /// </summary>
    public class ParamStg : IHierarchicalParameterStg, IStructuredParameterStorage2, IParamStg
    {
        private XmlElement _key;
        private readonly Stack<XmlElement> _parents = new Stack<XmlElement>();

        /// <param name="storage">An XmlDocument, an XmlElement or another storage.</param>
        public ParamStg(object storage)
        {
            IHierarchicalParameterStg other = storage as IHierarchicalParameterStg;
            if (other != null)
            {
                storage = other.RawSTG;
            }
            XmlDocument document = storage as XmlDocument;
            if (document != null)
            {
                storage = document.DocumentElement ?? document.AppendChild(document.CreateElement("State"));
            }
            _key = storage as XmlElement;
            if (_key == null)
            {
                throw new ArgumentException("Not an XML storage: " + storage, "storage");
            }
        }

        public object RawSTG
        {
            get { return _key; }
        }

        public ParamStg OpenKey(string keyName)
        {
            XmlElement child = Child(keyName, false);
            return child == null ? null : new ParamStg(child);
        }

        IStructuredParameterStorage2 IStructuredParameterStorage2.OpenKey(string keyName)
        {
            return OpenKey(keyName);
        }

        public IHierarchicalParameterStg Clone(string keyName)
        {
            return new ParamStg(Child(keyName, true));
        }

        /// <summary>Makes the child key current, creating it when missing.</summary>
        public void EnterKey(string keyName)
        {
            XmlElement child = Child(keyName, true);
            _parents.Push(_key);
            _key = child;
        }

        public void LeaveKey()
        {
            _key = _parents.Pop();
        }

        public bool GetBoolValue(string name, bool defaultValue)
        {
            string value = GetStrValue(name, null);
            if (value == null)
            {
                return defaultValue;
            }
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public void SetBoolValue(string name, bool value)
        {
            SetStrValue(name, value ? "1" : "0");
        }

        public int GetLongValue(string name, int defaultValue)
        {
            string value = GetStrValue(name, null);
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public void SetLongValue(string name, int value)
        {
            SetStrValue(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public double GetDoubleValue(string name, double defaultValue)
        {
            string value = GetStrValue(name, null);
            return value == null ? defaultValue : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public void SetDoubleValue(string name, double value)
        {
            SetStrValue(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public string GetStrValue(string name, string defaultValue)
        {
            XmlAttribute attribute = _key.Attributes[XmlConvert.EncodeLocalName(name)];
            return attribute == null ? defaultValue : attribute.Value;
        }

        public void SetStrValue(string name, string value)
        {
            _key.SetAttribute(XmlConvert.EncodeLocalName(name), value);
        }

        /// <summary>A null or empty key name names this key itself, as a registry key does.</summary>
        private XmlElement Child(string keyName, bool create)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return _key;
            }
            string elementName = XmlConvert.EncodeLocalName(keyName);
            XmlElement child = _key[elementName];
            if (child == null && create)
            {
                child = (XmlElement)_key.AppendChild(_key.OwnerDocument.CreateElement(elementName));
            }
            return child;
        }
    }
}
