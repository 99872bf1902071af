/*
 * Loads the start page's markup; there is no other code behaviour.
 */
using Obtato.DataExportTool.Controls;
using System.Windows.Controls;

namespace Obtato.DataExportTool.Views.Pages
{
    public partial class StartPage : LoadedNotifierPage
    {
        public StartPage() : base()
        {
            InitializeComponent();
        }

    }
}
