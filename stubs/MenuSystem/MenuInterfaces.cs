// Stand-in for the interfaces of the maker's menu system (Lornevia.MenuManagement), which is not to be
// had: plain declarations of the members that the window manager calls. IWindowManager belongs to the
// maker's managed interfaces; it stands here because it names the menu interfaces.
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using System.Xml;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.MenuManagement;

namespace Lornevia.MenuManagement
{
    public enum MenuPosition
    {
        Left,
        Right
    }

    public interface IMenu
    {
        void Load(XmlNode node, ServiceLocator locator);
    }

    public interface IMenuSystem : IMenu
    {
        MenuPosition Position { get; set; }
        double Width { get; }
        void CloseContextAreas();
    }

    public interface ITopBar
    {
        string ProductSubText { get; set; }
    }

    public interface IBottomBarModes
    {
        void Clear();

        /// <summary>A null list adds nothing.</summary>
        void Add(List<string> modes);

        void Select(string mode);
    }

    public static class MenuInit
    {
        /// <summary>
        /// Reads the menu file, a plain XML document whose SOS element holds MenuControl, TopLine and
        /// BottomLine. The file name is relative to the application root and may use backslashes.
        /// </summary>
        public static XmlDocument Load(string applicationRootPath, string menuFileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(applicationRootPath, menuFileName.Replace('\\', Path.DirectorySeparatorChar)));
            return document;
        }
    }
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    public interface IWindowManager
    {
        ITopBar TopBar { get; }
        IMenuSystem MenuSystem { get; }
        Dispatcher MainWindowDispatcher { get; }
        string EncPath { get; }
    }
}
