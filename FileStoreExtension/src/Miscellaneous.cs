/*
 * WPF user control whose content comes from its XAML markup.
 */
using System.Windows.Controls;

namespace FileStore.Extension {
    public sealed partial class Miscellaneous : UserControl {
        public Miscellaneous() {
            // Builds the control's child elements from that markup.
            this.InitializeComponent();
        }
    }
}
