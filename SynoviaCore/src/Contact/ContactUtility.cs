/*
 * Opens an email composer with one recipient filled in. The send intent is started from a task
 * created through the injected task factory, not on the caller's thread.
 */
using Android.Content;
using Synovia.Core.Tasks;

namespace Synovia.Core.Contact
{
    public class ContactUtility : IContactUtility
    {
        /// <summary>
        /// MIME type for email messages, so email apps match the send intent.
        /// </summary>
        private static string emailType = "message/rfc822";
        private readonly IContextProvider contextProvider;
        private readonly ITaskFactory taskFactory;

        public ContactUtility(IContextProvider contextProvider, ITaskFactory taskFactory)
        {
            this.contextProvider = contextProvider;
            this.taskFactory = taskFactory;
        }

        public void ContactByEmail(string url)
        {
            taskFactory.StartNew(() =>
            {
                var emailIntent = new Intent(Intent.ActionSend);
                // ExtraEmail takes a string array of recipients; the url argument goes in as the
                // only entry.
                emailIntent.PutExtra(Intent.ExtraEmail, new[] {url});
                emailIntent.SetType(emailType);
                contextProvider.Context.StartActivity(emailIntent);
            });
        }
    }
}
