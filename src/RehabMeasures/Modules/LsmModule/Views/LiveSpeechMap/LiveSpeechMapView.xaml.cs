/*
 * Code-behind for the live speech map view, which can be built with or without a data context.
 */
using System.Windows.Controls;

namespace Modules.LsmModule.Views.LiveSpeechMap
{
    /// <summary>
    /// Interaction logic for LiveSpeechMapView.xaml
    /// </summary>
    public partial class LiveSpeechMapView : UserControl
    {
        public LiveSpeechMapView()
        {
            InitializeComponent();
        }

        public LiveSpeechMapView(object context)
        {
            // Set before InitializeComponent, so bindings in the markup find this context as they
            // are created.
            DataContext = context;
            InitializeComponent();
        }
    }
}
