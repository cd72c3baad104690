/*
 * Component holding localizable text that the analyzer form shows while loading plugins and when
 * starting or stopping, set through the designer like any other component property.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Galdetix.Analyzer
{
    public partial class StringProvider : Component
    {
        public StringProvider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding the component to the container lets the container dispose it together with the
        /// other components it holds.
        /// </summary>
        public StringProvider(IContainer container)
        {
            container.Add(this);
            
            InitializeComponent();
        }

        [Localizable(true)]
        public string Error { get; set; }
        [Localizable(true)]
        public string LoadingPlugins { get; set; }
        [Localizable(true)]
        public string Ready { get; set; }
        [Localizable(true)]
        public string Start { get; set; }
        [Localizable(true)]
        public string Stop { get; set; }
    }
}
