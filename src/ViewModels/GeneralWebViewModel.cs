/*
 * View model for a page that shows web content through the bindable WebSource property; its
 * IViewModel lifecycle members do nothing and GetTitle returns the inherited Title.
 */
using System.Windows.Input;
using MivoTro.Interfaces;
using MivoTro.ViewFactory;
using Xamarin.Forms;

namespace MivoTro.ViewModels
{
	public class GeneralWebViewModel : BaseViewModel, IViewModel
	{
		private WebViewSource _webSource;

		public WebViewSource WebSource
		{
			get { return _webSource; }
			set { SetProperty(ref _webSource, value); }
		}

		public ICommand ViewWebsiteCommand { get; private set; }

		public GeneralWebViewModel(IConfigurationStore configurationStore, INavigationCoordinator navigationCoordinator)
			: base(configurationStore, navigationCoordinator)
		{
		}

		public string GetTitle()
		{
			return Title;
		}

		/// <summary>
		/// No initialisation or navigation state is used.
		/// </summary>
		public void Init()
		{
			
		}

		public void NavigatedTo(object stateObject)
		{
			
		}

		public void NavigatingTo(object stateObject)
		{
			
		}
	}
}
