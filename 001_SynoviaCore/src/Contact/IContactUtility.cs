namespace Synovia.Core.Contact
{
    /// <summary>
    /// Platform hook for contacting support by e-mail.
    /// </summary>
    public interface IContactUtility
    {
        void ContactByEmail(string url);
    }
}
