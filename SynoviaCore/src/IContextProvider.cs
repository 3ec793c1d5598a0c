/*
 * Gives services the current Android Context and Activity without holding them directly.
 */
using Android.App;
using Android.Content;

namespace Synovia.Core
{
    public interface IContextProvider
    {
        Context Context { get; }
        Activity Activity { get; }
    }
}
