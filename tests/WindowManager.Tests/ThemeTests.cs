/*
 * Holds Generic.xaml against the metadata of FormBase, FormBase2 and FormBaseViewModel, read
 * through Net48Metadata so WPF never loads. The first test requires every TemplatePart name that a
 * class declares to appear as an x:Name in that class's style. The second extracts each "{Binding
 * path}" from the styles and follows it property by property from the DataContext type its
 * comments name, switching to FormBaseViewModel wherever a segment is ViewModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace WindowManager.Tests
{
    /// <summary>
    /// WPF finds a template part or a binding's property only at run time, and WPF does not run here:
    /// these tests hold Generic.xaml against the classes' metadata, read without loading WPF.
    /// </summary>
    public class ThemeTests
    {
        /// <summary>
        /// x:Name lives in the XAML language namespace, so names are read as Xaml + "Name", never
        /// as a plain Name attribute.
        /// </summary>
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// Generic.xaml is read from the test's output folder once per test class and shared by
        /// both tests.
        /// </summary>
        private static readonly XDocument Theme = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Generic.xaml"));
        private const string FormBaseNamespace = "Lornevia.ScreenManagement.WindowManager.FormBase.";

        private static MetadataLoadContext LoadWindowManager(out Assembly windowManager)
        {
            // Besides the window manager itself, the resolver gets the two assemblies its types
            // refer to, so their base and property types can be resolved.
            string[] ours = { "Lornevia.ScreenManagement.WindowManager.dll", "Lornevia.CommonAndInterfaces.dll", "MenuSystem.dll" };
            var context = Net48Metadata.Open(ours.Select(file => Path.Combine(AppContext.BaseDirectory, file)));
            windowManager = context.LoadFromAssemblyName("Lornevia.ScreenManagement.WindowManager");
            return context;
        }

        private static XElement StyleOf(string className)
        {
            // The style is matched by the exact TargetType text with the fb prefix; Single throws
            // when no style, or more than one, targets the class.
            return Theme.Root.Elements().Single(e => (string)e.Attribute("TargetType") == "{x:Type fb:" + className + "}");
        }

        private static string[] BindingPaths(IEnumerable<XElement> elements)
        {
            // Only attribute values that start with "{Binding " count, and only the path right
            // after it is kept: "{Binding A.B, Mode=OneWay}" yields "A.B".
            return elements.Attributes()
                .Select(a => Regex.Match(a.Value, @"^\{Binding (\w[\w.]*)"))
                .Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
        }

        private static void AssertPropertiesExist(Type source, string[] paths, Type viewModel)
        {
            foreach (string path in paths)
            {
                Type type = source;
                // For "ViewModel.A" the first segment is looked up on the source type; because it
                // is ViewModel, A is then looked up on FormBaseViewModel rather than on the
                // declared interface.
                foreach (string property in path.Split('.'))
                {
                    PropertyInfo info = type.GetProperty(property);
                    Assert.True(info != null, type.Name + " has no property " + property + " (binding " + path + ")");
                    // FormBase2.ViewModel is typed by the interface; the dialogs hand in a FormBaseViewModel.
                    type = property == "ViewModel" ? viewModel : info.PropertyType;
                }
            }
        }

        [Fact]
        public void EachDialogBasesStyle_HoldsEveryTemplatePartTheClassLooksUp()
        {
            Assembly windowManager;
            using (LoadWindowManager(out windowManager))
            {
                foreach (string className in new[] { "FormBase", "FormBase2" })
                {
                    // The attribute's type is WPF's, so its data is read rather than instantiated;
                    // Single throws if a TemplatePart carries no Name.
                    var parts = windowManager.GetType(FormBaseNamespace + className).GetCustomAttributesData()
                        .Where(a => a.AttributeType.Name == "TemplatePartAttribute")
                        .Select(a => (string)a.NamedArguments.Single(n => n.MemberName == "Name").TypedValue.Value);
                    var names = StyleOf(className).Descendants().Select(e => (string)e.Attribute(Xaml + "Name")).Where(n => n != null);

                    // Except reports only parts the style lacks; extra named elements in the style
                    // are allowed.
                    Assert.Empty(parts.Except(names));
                }
                // Exactly one element may be named PART_WindowContainer, since the second test
                // takes its bindings with Single.
                Assert.Single(StyleOf("FormBase2").Descendants(), e => (string)e.Attribute(Xaml + "Name") == "PART_WindowContainer");
            }
        }

        [Fact]
        public void EveryBinding_NamesAPropertyOfItsSource()
        {
            Assembly windowManager;
            using (LoadWindowManager(out windowManager))
            {
                Type formBase = windowManager.GetType(FormBaseNamespace + "FormBase");
                Type formBase2 = windowManager.GetType(FormBaseNamespace + "FormBase2");
                Type viewModel = windowManager.GetType(FormBaseNamespace + "FormBaseViewModel");
                XElement style2 = StyleOf("FormBase2");
                // DescendantsAndSelf also covers bindings written on the container element itself.
                string[] container = BindingPaths(style2.Descendants().Single(e => (string)e.Attribute(Xaml + "Name") == "PART_WindowContainer").DescendantsAndSelf());

                // FormBase is its own DataContext.
                AssertPropertiesExist(formBase, BindingPaths(StyleOf("FormBase").Descendants()), viewModel);
                // FormBase2's container's DataContext is the window; no binding of its style lies outside it.
                AssertPropertiesExist(formBase2, container, viewModel);
                // The container's bindings are a subset of the style's, so equal counts prove no
                // FormBase2 binding lies outside the container.
                Assert.Equal(BindingPaths(style2.Descendants()).Length, container.Length);
            }
        }
    }
}
