using System.Windows;

namespace WeltaTo.ImageConnect.View
{
    /// <summary>
    /// Interaction logic for ViewMetadataView.xaml
    /// </summary>
    public partial class ViewMetadataView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewMetadataView"/> class.
        /// </summary>
        public ViewMetadataView()
        {
            InitializeComponent();
        }
    }
}
