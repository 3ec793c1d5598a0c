using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool
{
    public static class NavigationExtensions
    {
        /// <summary>
        /// Pushes the page unless a page of its type is already on top.
        /// </summary>
        public static Task PushAsyncSingle(this INavigation navigation, Page page)
        {
            return navigation.NavigationStack.LastOrDefault()?.GetType() == page.GetType()
                ? Task.CompletedTask
                : navigation.PushAsync(page);
        }

        /// <summary>
        /// Pushes the modal page unless a modal page of its type is already on top.
        /// </summary>
        public static Task PushModalAsyncSingle(this INavigation navigation, Page page)
        {
            return navigation.ModalStack.LastOrDefault()?.GetType() == page.GetType()
                ? Task.CompletedTask
                : navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Pops the top modal page when it is a TPage, and disposes it.
        /// </summary>
        public static async Task PopAndDisposeModalAsync<TPage>(this INavigation navigation) where TPage : Page
        {
            if (navigation.ModalStack.LastOrDefault() is TPage)
            {
                (await navigation.PopModalAsync() as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Removes every TPage from the navigation stack.
        /// </summary>
        public static void RemovePage<TPage>(this INavigation navigation) where TPage : Page
        {
            foreach (var page in navigation.NavigationStack.OfType<TPage>().ToList())
            {
                navigation.RemovePage(page);
            }
        }
    }
}
