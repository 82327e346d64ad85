// TYPE SHELL for the tests under Mono, not WPF: Mono has no PresentationFramework, so a test that
// reaches MovieListViewColumn.ColumnDataType (an enum nested in a GridViewColumn subclass, named by
// IndexManager.Merge and MovieListSorter) could not load it. This assembly has WPF's name, version
// and public key (Mono's WindowsBase key, token 31bf3856ad364e35; delay-signed) and only the base
// class that code names, with no logic. tests/Tests.csproj builds it beside the tests on
// non-Windows systems only; on Windows the real WPF is loaded.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows.Controls
{
    public class GridViewColumn : System.Windows.DependencyObject
    {
    }
}
