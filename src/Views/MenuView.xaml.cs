/*
 * Side-menu page: a tapped row clears the selection, then asks the view model, when it is a
 * MenuViewModel, to activate that row's menu type, with a flag that ignores taps arriving while an
 * activation is still awaited.
 */
using MivoTro.Interfaces;
using MivoTro.Dto;
using MivoTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoTro.Views
{
    public partial class MenuView : BasePage
    {
        public MenuView()
        {
            InitializeComponent();
        }

        public override void Init()
        {
        }

        bool _handlingItemTapped;

        async void ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MenuListView.SelectedItem = null; // de-select the row

            if (!this._handlingItemTapped) // prevents a double-tap on a cell causing a crash
            {
                this._handlingItemTapped = true;
                try
                {
                    var menuItem = e.Item as Dto.MenuItem;
                    if (menuItem != null)
                    {
                        await (this.ViewModel as MenuViewModel)?.ActivateAsync(menuItem.MenuType);
                    }
                }
                finally
                {
                    // Reset in finally so that a thrown activation does not leave the menu
                    // ignoring every later tap.
                    this._handlingItemTapped = false;
                }
            }
        }
    }
}
