/*
 * Creates the view models for individual features by combining shared services, received once at
 * construction, with arguments given on each call. Each call returns a new FeatureViewModel and
 * nothing is cached, so two calls for the same feature yield separate instances.
 */
using Synovia.Core.Connectivity;
using Synovia.Core.Features;
using Synovia.Core.Localization;
using Synovia.Core.Storage;
using Synovia.Core.Tasks;
using Xamarin.Forms;
using Common.Logging;

namespace Synovia.MaintenanceTool.ViewModels
{
	public class ViewModelFactory : IViewModelFactory
	{
		private readonly INavigation navigation;
		private readonly IFeatureInstaller installer;
		private readonly ITranslationProvider translationProvider;
		private readonly IConnectivity connectivity;
		private readonly IDialogService dialogService;
		private readonly ITaskFactory taskFactory;
		private readonly IPageFactory pageFactory;
		private readonly IOrderStorage orderStorage;

		public ViewModelFactory(INavigation navigation, IFeatureInstaller installer, ITranslationProvider translationProvider,
			IConnectivity connectivity, IDialogService dialogService, ITaskFactory taskFactory, IPageFactory pageFactory, IOrderStorage orderStorage)
		{
			this.navigation = navigation;
			this.installer = installer;
			this.translationProvider = translationProvider;
			this.connectivity = connectivity;
			this.dialogService = dialogService;
			this.taskFactory = taskFactory;
			this.pageFactory = pageFactory;
			this.orderStorage = orderStorage;
		}

		/// <summary>
		/// The caller supplies the owning list view model, the feature and its licence count. The
		/// same navigation, dialog, connectivity, installer, storage and task services go to every
		/// view model created here.
		/// </summary>
		public IFeatureViewModel CreateFeatureViewModel(IFeaturesListViewModel featuresListViewModel, IFeature feature, int licenseCount)
		{
			return new FeatureViewModel(feature, translationProvider, navigation, taskFactory, dialogService, connectivity, installer, pageFactory, featuresListViewModel, orderStorage, licenseCount);
		}
	}
}
