/*
 * Loads the master-detail shell's XAML and makes its master pane open as a popover over the
 * detail.
 */
using MivoTro.Dto;
using MivoTro.Interfaces;
using MivoTro.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoTro.Views
{
    public partial class MasterDetailView : MasterDetailPage
    {
        public MasterDetailView()
        {
            InitializeComponent();

            MasterBehavior = MasterBehavior.Popover;
        }
    }
}
