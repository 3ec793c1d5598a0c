using System;
using Xamarin.Forms;
using ReactiveUI;
using Synovia.MaintenanceTool.Protocols;
using Synovia.MaintenanceTool.IO;
using Synovia.MaintenanceTool.Extensions;
using Synovia.MaintenanceTool.Core.RXUI;
using Synovia.MaintenanceTool.Services;
using Synovia.MaintenanceTool.Core.Ninject;

namespace Synovia.MaintenanceTool
{
    public partial class App : Application, IContainerResolver
    {

        public App()
        {


            InitializeComponent();
            // Registration must come before the router setup and every resolve below.
            NinjectRegistrar.RegisterServices();            
            RXUIRouter.Configure(Resolver.Current);      //RXUI subsystem configure

            // WhenAnyValue also emits the current value, so this runs once now and again on every
            // data context change.
            this.DataContextProvider.
                            WhenAnyValue(x => x.DataContext).
                            Subscribe(dataContext =>
                              {
                                  this.MainPage = Resolver.Resolve<MainPage>();
                              });

            Extensions.PageExtensions.CurrentRouter = Resolver.Get<RouterViewModel>();          

            var parentValues = new object[] { Resolver.Get<IDataContextProvider>(), Resolver.Get<IDeviceConnector>() };

            // Assigned after subscribing, so this page shows at startup until the data context
            // changes.
            this.MainPage = new MainPage
            {
                BindingContext = new { dataContextProvider = parentValues[0], deviceConnector = parentValues[1], root = this }
            };
           
        }


        public T Resolve<T>()
        {
            return Resolver.Current.Resolve<T>();
        }
    }
}
