// Stand-in for MaterialDesignThemes.Wpf (assembly attributes): the XAML namespace URI that the program's XAML maps
// with xmlns:materialDesign, and the theme dictionary (Themes/Generic.xaml) that holds the default templates of
// DialogHost, Snackbar, PopupBox and PackIcon.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]
