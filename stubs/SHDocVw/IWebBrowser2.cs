// STAND-IN: the browser's COM interop (SHDocVw, "Microsoft Internet Controls") cannot be had here.
// This plain interface carries only the members XbapFTHelper and WindowLayout use, so that the
// library compiles; it is not the real type library. Outside a browser host GetWebBrowser()
// returns null, so nothing calls it. On Windows, reference the real interop assembly instead.
namespace SHDocVw
{
    public interface IWebBrowser2
    {
        string LocationURL { get; }
        object Parent { get; }
        string StatusText { get; set; }
        bool AddressBar { get; set; }
        bool MenuBar { get; set; }
        bool StatusBar { get; set; }
        int ToolBar { get; set; }
    }
}
