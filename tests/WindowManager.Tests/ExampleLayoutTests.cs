/*
 * Checks, against the example application's files, that its root holds each assembly, type and
 * menu button the window manager looks for. Config.xml's Container element leads two ways: its
 * MenuFile attribute names the menu file, whose TopLine is read for button and image tags, and its
 * WindowType element names the workspace assembly and type. The bin folder's assemblies and the
 * workspace are then opened through Net48Metadata, so types are found by name and checked by base
 * type and interface without being loaded to run.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace WindowManager.Tests
{
    /// <summary>
    /// MainFrame and ReplayLine load assemblies and types by path and name, and carry on without
    /// what they do not find: the example's application root must hold each of them.
    /// </summary>
    public class ExampleLayoutTests
    {
        /// <summary>
        /// The root comes from an AssemblyMetadata attribute of the test assembly; Setting fails
        /// through Single if the key is absent or given twice.
        /// </summary>
        private static readonly string Root = Net48Metadata.Setting("ExampleApplicationRoot");

        private static string AtRoot(string relativePath)
        {
            // The configured paths use backslashes, e.g. "bin\MenuSystem.dll" becomes
            // "bin/MenuSystem.dll", which Path.Combine and the file calls accept on Windows and
            // elsewhere alike.
            return Path.Combine(Root, relativePath.Replace('\\', '/'));
        }

        private static bool IsUserControl(System.Type type)
        {
            // Types from a MetadataLoadContext are not the runtime's types, so the base chain is
            // compared by full name; no WPF type is needed, and reaching null past object means no
            // UserControl was found.
            for (; type != null; type = type.BaseType)
            {
                if (type.FullName == "System.Windows.Controls.UserControl")
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void TheApplicationRoot_HoldsWhatTheWindowManagerLoads()
        {
            XElement container = XDocument.Load(AtRoot("Config.xml")).Root.Element("Container");
            // MenuFile is taken relative to the application root; a missing attribute or element
            // ends in an exception rather than a failed assertion.
            XElement topLine = XDocument.Load(AtRoot((string)container.Attribute("MenuFile"))).Root.Element("TopLine");
            XElement windowType = container.Element("WindowType");
            string workspacePath = AtRoot((string)windowType.Attribute("AssemblyName"));

            // Every Tag that MainFrame.Button_Click handles, and the logo that a double click toggles.
            Assert.Equal(new[] { "CloseApplication", "MenuOnOff", "Minimize", "NormalizeMaximize", "OpenSnapShotFolder", "Snapshot" },
                         topLine.Elements("Button").Select(b => (string)b.Attribute("Tag")).OrderBy(t => t));
            Assert.Equal("Logo", (string)topLine.Element("Image").Attribute("Tag"));

            // The workspace assembly is appended because it may lie outside bin; the resolver must
            // see it to load it by path below.
            using (var context = Net48Metadata.Open(Directory.GetFiles(AtRoot("bin"), "*.dll").Append(workspacePath)))
            {
                Assembly menuSystem = context.LoadFromAssemblyPath(AtRoot(@"bin\MenuSystem.dll"));
                foreach (string control in new[] { "Menu.MenuSystem", "TopBar.TopBar", "BottomBar.BottomBar" })
                {
                    // GetType with true throws when the type is absent, so a missing control fails
                    // the test there; the control's name is the message when the type exists but
                    // is no UserControl.
                    Assert.True(IsUserControl(menuSystem.GetType("Lornevia.MenuManagement." + control, true)), control);
                }
                // ReplayLine writes Bin\CommonWpfForms.dll: the same folder on Windows.
                Assert.Contains(context.LoadFromAssemblyPath(AtRoot(@"bin\CommonWpfForms.dll")).GetType("Lornevia.FormsAndControls.ReplayDialog", true).GetInterfaces(), i => i.Name == "IForm2");
                var workspace = context.LoadFromAssemblyPath(workspacePath).GetType((string)windowType.Attribute("AssemblyType"), true);
                Assert.True(IsUserControl(workspace));
                // Interfaces are matched by simple name only, so any namespace of
                // IParameterProviderDN passes.
                Assert.Contains(workspace.GetInterfaces(), i => i.Name == "IParameterProviderDN");
            }
        }
    }
}
