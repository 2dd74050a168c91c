// Stand-in for the FontAwesome.WPF library: maps its XAML namespace to the FontAwesome.WPF code namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]
[assembly: XmlnsPrefix("http://schemas.fontawesome.io/icons/", "fa")]
