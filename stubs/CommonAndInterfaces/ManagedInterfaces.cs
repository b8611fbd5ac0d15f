// Stand-in for the managed interfaces of the maker's Lornevia.CommonAndInterfaces library, which is
// not to be had: plain declarations of the members that the window manager calls or implements.
// IWindowManager names the menu interfaces, so it stands in the MenuSystem stand-in.
using System;
using System.Collections;
using System.Windows;

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    public interface IHierarchicalParameterStg
    {
        /// <summary>The storage underneath, for a new ParamStg to open.</summary>
        object RawSTG { get; }

        /// <summary>A storage of its own for the child key, made when missing.</summary>
        IHierarchicalParameterStg Clone(string keyName);
    }

    public interface IComponentRunControl
    {
        bool LoadConfiguration(IHierarchicalParameterStg stg);
        bool AcquireServices(IServiceProvider integrator);
        bool Start();
        bool Stop();
        bool ReleaseServices();
    }

    public interface IComponentInfo
    {
        string Name { get; set; }
        int Id { get; set; }
        string Description { get; set; }
        IEnumerable Children { get; }
        object GetChildByName(string child);
    }

    public interface ISkinUser
    {
        void InitializeSkin(ISkinManager skinManager);
        void OnSkinChanged(object sender, EventArgs e);
    }

    public interface ISkinManager
    {
        void Advice(ISkinUser skinUser);
    }

    public interface ISkinBase
    {
        System.Drawing.Color BackgroundColor { get; }
    }

    public interface ILanguageUser
    {
        void OnLanguageChanged(object sender, EventArgs e);
    }

    public interface ILanguageManager
    {
        void Advice(ILanguageUser languageUser);
    }

    public interface IForm
    {
        void Initialize(IServiceProvider serviceProvider, IHierarchicalParameterStg storage, object[] otherObjects);
        uint Activate(int lModeless);
    }

    public interface IForm2
    {
        void Initialize(IServiceProvider serviceProvider, IHierarchicalParameterStg storage, object[] otherObjects);
        bool Show(bool modeless);
        bool Show(Window owner, bool modeless);
        string LaunchInfo { get; set; }
    }
}
