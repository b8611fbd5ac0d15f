using System.Runtime.CompilerServices;
using System.Windows;

// The default styles of FormBase and FormBase2 are in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("WindowManager.Tests")]
