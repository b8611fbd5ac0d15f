/*
 * Wraps two optional run-control interfaces and gives callers one set of lifecycle calls, a
 * Control getter and a Name getter. When both interfaces are supplied, the component one takes
 * precedence and the object one is used only when the component one is null. When both are null,
 * every lifecycle call does nothing and Control returns null.
 */
using System;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.ScreenManagement.WindowManager
{
    internal class RunControlWrapper
    {
        readonly IObjectRunControl _objectRunControl;
        readonly IComponentRunControl _componentRunControl;

        /// <summary>
        /// Either argument may be null, and nothing here checks them.
        /// </summary>
        internal RunControlWrapper(IObjectRunControl orc, IComponentRunControl crc)
        {
            _objectRunControl = orc;
            _componentRunControl = crc;
        }

        /// <summary>
        /// The component path casts configuration to IHierarchicalParameterStg, so a non-null value
        /// of another type throws InvalidCastException there. The object path passes the value
        /// through as it is.
        /// </summary>
        internal void LoadConfiguration(object configuration)
        {
            if (_componentRunControl != null)
            {
                _componentRunControl.LoadConfiguration((IHierarchicalParameterStg)configuration);
            }
            else if (_objectRunControl != null)
            {
                _objectRunControl.LoadConfiguration(configuration);
            }
        }

        internal void AcquireServices(IServiceProvider pUnkRunContext)
        {
            if (_componentRunControl != null)
            {
                _componentRunControl.AcquireServices(pUnkRunContext);
            }
            else if (_objectRunControl != null)
            {
                _objectRunControl.AcquireServices(pUnkRunContext);
            }
        }

        internal void Start()
        {
            if (_componentRunControl != null)
            {
                _componentRunControl.Start();
            }
            else if (_objectRunControl != null)
            {
                _objectRunControl.Start();
            }
        }

        internal void Stop()
        {
            if (_componentRunControl != null)
            {
                _componentRunControl.Stop();
            }
            else if (_objectRunControl != null)
            {
                _objectRunControl.Stop();
            }
        }

        internal void ReleaseServices()
        {
            if (_componentRunControl != null)
            {
                _componentRunControl.ReleaseServices();
            }
            else if (_objectRunControl != null)
            {
                _objectRunControl.ReleaseServices();
            }
        }

        /// <summary>
        /// Returns the interface that the lifecycle calls use, so callers get the same instance
        /// that is being started and stopped.
        /// </summary>
        internal object Control
        {
            get
            {
                if (_componentRunControl != null)
                {
                    return _componentRunControl;
                }
                else
                {
                    return _objectRunControl;
                }
            }
        }

        /// <summary>
        /// Each interface is checked for both info types, with the type matching its own kind tried
        /// first. If the component control implements neither type, the object control is still
        /// tried before null is returned.
        /// </summary>
        internal string Name
        {
            get
            {
                if (_componentRunControl != null)
                {
                    if (_componentRunControl is IComponentInfo)
                    {
                        return ((IComponentInfo)_componentRunControl).Name;
                    }
                    else if (_componentRunControl is IObjectInfo)
                    {
                        return ((IObjectInfo)_componentRunControl).Name;
                    }
                }
                if (_objectRunControl != null)
                {
                    if (_objectRunControl is IObjectInfo)
                    {
                        return ((IObjectInfo)_objectRunControl).Name;
                    }
                    else if (_objectRunControl is IComponentInfo)
                    {
                        return ((IComponentInfo)_objectRunControl).Name;
                    }
                }
                return null;
            }
        }
    }
}
