/*
 * Opens email contact from the given URL.
 */
namespace Synovia.Core.Contact
{
    public interface IContactUtility
    {
        void ContactByEmail(string url);
    }
}
