/*
 * User control whose designer part holds one browse control set for writing, not reading.
 */
using System.Windows.Forms;

namespace Galdetix.Analyzer.Pipe.BaseRecorder
{
    public partial class BaseRecorderProcessorCreatorControl : UserControl
    {
        public BaseRecorderProcessorCreatorControl()
        {
            InitializeComponent();
        }
    }
}
