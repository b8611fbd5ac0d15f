// Stand-ins for the controls of the maker's menu system (MenuSystem.dll), which is not to be had. The
// window manager creates them by name. They are built from the nodes of the plain XML menu file: the
// menu's items set parameters through the parameter server, the top bar's buttons and logo carry the
// Tags that the window manager handles, and the bottom bar shows the modes as radio buttons tagged
// with the mode's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.MenuManagement
{
    /// <summary>
    /// A bar of the frame window, on the window manager's display settings (its inherited
    /// DataContext). It keeps no state of its own to persist.
    /// </summary>
    public abstract class MenuBar : UserControl, IMenu, IPersistStateDN, IObjectInfo
    {
        protected readonly StackPanel Items = new StackPanel { Orientation = Orientation.Horizontal };

        protected MenuBar(string name)
        {
            Name = name;
            Content = Items;
            SetBinding(BackgroundProperty, "BackgroundBrush");
        }

        public abstract void Load(XmlNode node, ServiceLocator locator);

        protected static IEnumerable<XmlElement> Elements(XmlNode node)
        {
            foreach (XmlNode child in node != null ? node.ChildNodes : new XmlDocument().ChildNodes)
            {
                if (child is XmlElement)
                {
                    yield return (XmlElement)child;
                }
            }
        }

        public void LoadState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = 0;
        }

        public void SaveState_r(object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum, out int result)
        {
            result = 0;
        }

        public string CLSID
        {
            get { return GetType().GUID.ToString("B"); }
        }

        public string Description { get; set; }

        public void EnumSubObjects(out object ppIUnkEnum)
        {
            ppIUnkEnum = new object[0].GetEnumerator();
        }

        public int ID { get; set; }

        public object MetaObject
        {
            get { return null; }
        }

        public object Owner
        {
            get { return Parent; }
        }

        public int SubObjectsCount
        {
            get { return 0; }
        }
    }
}

namespace Lornevia.MenuManagement.Menu
{
    /// <summary>
    /// Group elements give headings, Item elements buttons: Text is shown, and a click sets the
    /// parameter path Parameter to Value (an int, a double or else a string).
    /// </summary>
    public class MenuSystem : UserControl, IMenuSystem, IComponentRunControl, IComponentInfo
    {
        private readonly StackPanel _items = new StackPanel();

        public MenuSystem()
        {
            Name = "MenuSystem";
            Width = 220;
            Content = new ScrollViewer { Content = _items, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            SetBinding(BackgroundProperty, "BackgroundBrush");
        }

        public MenuPosition Position { get; set; }

        /// <summary>This menu opens no context areas, so there is nothing to close.</summary>
        public void CloseContextAreas()
        {
        }

        public void Load(XmlNode node, ServiceLocator locator)
        {
            IParameterServerDN parameterServer = locator.LocateService(typeof(IParameterServerDN)) as IParameterServerDN;
            foreach (XmlNode item in node.SelectNodes(".//Group|.//Item"))
            {
                string text = ((XmlElement)item).GetAttribute("Text");
                if (item.Name == "Group")
                {
                    _items.Children.Add(new TextBlock { Text = text, FontWeight = FontWeights.Bold, Margin = new Thickness(4, 8, 4, 2) });
                    continue;
                }
                string path = ((XmlElement)item).GetAttribute("Parameter");
                object value = ParseValue(((XmlElement)item).GetAttribute("Value"));
                Button button = new Button { Content = text, Margin = new Thickness(4, 1, 4, 1) };
                button.Click += (sender, e) =>
                {
                    int result;
                    parameterServer.SetParameterNC_r(path, value, out result);
                    if (result < 0)
                    {
                        MsgLog.LogWarningMessage("Menu: " + path + " refused " + value);
                    }
                };
                _items.Children.Add(button);
            }
        }

        private static object ParseValue(string text)
        {
            int number;
            double real;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return real;
            }
            return text;
        }

        /// <summary>Reads the menu's Width from its configuration key.</summary>
        public bool LoadConfiguration(IHierarchicalParameterStg stg)
        {
            Width = new ParamStg(stg).GetDoubleValue("Width", Width);
            return true;
        }

        public bool AcquireServices(IServiceProvider integrator)
        {
            return true;
        }

        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool ReleaseServices()
        {
            return true;
        }

        public int Id { get; set; }
        public string Description { get; set; }

        public IEnumerable Children
        {
            get { return new object[0]; }
        }

        public object GetChildByName(string child)
        {
            return null;
        }
    }
}

namespace Lornevia.MenuManagement.TopBar
{
    /// <summary>
    /// The product's name and sub text, then the TopLine node's elements in order: Button elements
    /// (Tag, Text) and Image elements (Tag), the latter drawn as a round logo.
    /// </summary>
    public class TopBar : MenuBar, ITopBar
    {
        private readonly TextBlock _productSubText = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };

        public TopBar()
            : base("TopBar")
        {
            TextBlock product = new TextBlock { Margin = new Thickness(4), FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            product.SetBinding(TextBlock.TextProperty, new MultiBinding { Bindings = { new Binding("ProductName"), new Binding("ProductNumber") }, StringFormat = "{0} {1}" });
            Items.Children.Add(product);
            Items.Children.Add(_productSubText);
        }

        public string ProductSubText
        {
            get { return _productSubText.Text; }
            set { _productSubText.Text = value; }
        }

        public override void Load(XmlNode node, ServiceLocator locator)
        {
            foreach (XmlElement element in Elements(node))
            {
                if (element.Name == "Image")
                {
                    DrawingImage logo = new DrawingImage(new GeometryDrawing(Brushes.SteelBlue, null, new EllipseGeometry(new Point(12, 12), 12, 12)));
                    Items.Children.Insert(0, new Image { Source = logo, Tag = element.GetAttribute("Tag"), Width = 24, Height = 24, Margin = new Thickness(4) });
                }
                else if (element.Name == "Button")
                {
                    Items.Children.Add(new Button { Content = element.GetAttribute("Text"), Tag = element.GetAttribute("Tag"), Margin = new Thickness(2), MinWidth = 28 });
                }
            }
        }
    }
}

namespace Lornevia.MenuManagement.BottomBar
{
    /// <summary>The BottomLine node's Text elements, then one radio button a mode, tagged with its name.</summary>
    public class BottomBar : MenuBar, IBottomBarModes
    {
        private readonly StackPanel _modes = new StackPanel { Orientation = Orientation.Horizontal };

        public BottomBar()
            : base("BottomBar")
        {
            Items.Children.Add(_modes);
        }

        public override void Load(XmlNode node, ServiceLocator locator)
        {
            foreach (XmlElement element in Elements(node))
            {
                Items.Children.Insert(Items.Children.Count - 1, new TextBlock { Text = element.GetAttribute("Text"), Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
            }
        }

        public void Clear()
        {
            _modes.Children.Clear();
        }

        public void Add(List<string> modes)
        {
            foreach (string mode in modes ?? new List<string>())
            {
                _modes.Children.Add(new RadioButton { Content = mode, Tag = mode, GroupName = "Modes", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
            }
        }

        public void Select(string mode)
        {
            foreach (RadioButton button in _modes.Children)
            {
                button.IsChecked = Equals(button.Tag, mode);
            }
        }
    }
}
