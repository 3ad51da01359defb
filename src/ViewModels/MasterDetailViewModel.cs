/*
 * Master-detail shell view model whose IViewModel lifecycle hooks are all empty; it only passes
 * its injected services to BaseViewModel and exposes the base Title.
 */
using MivoTro.Interfaces;
using MivoTro.Utility;
using Xamarin.Forms;
using MivoTro.ViewFactory;

namespace MivoTro.ViewModels
{
    public class MasterDetailViewModel : BaseViewModel, IViewModel
    {
                #region ctor
        public MasterDetailViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator)
            : base(configurationStore, navigationCoordinator)
        {
           
        }

        #endregion



        public void NavigatingTo(object stateObject)
        {

        }

        public void NavigatedTo(object stateObject)
        {

        }

        public string GetTitle()
        {
            // Title is never assigned in this class, so the value is whatever BaseViewModel holds.
            return Title;
        }

        public void Init()
        {

        }
    }
}
