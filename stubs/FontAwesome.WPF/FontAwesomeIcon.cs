// Stand-in for the FontAwesome.WPF library's icon list: only the icons this program uses.
namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        Spinner
    }
}
