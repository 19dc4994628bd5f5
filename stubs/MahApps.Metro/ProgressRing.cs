// Stand-in for the MahApps.Metro control library, which NuGet does not serve here: only the
// ProgressRing that the loading view places, under the library's XAML namespace.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Shows an indeterminate progress indicator.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            this.IsIndeterminate = true;
        }
    }
}
