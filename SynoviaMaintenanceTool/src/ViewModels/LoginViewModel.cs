/*
 * Drives a login screen with three outcomes: an authenticated login, a guest login that skips
 * authentication, and a failure whose reason is published through LoginError. The commands start
 * the flows. DoLogin hands a semaphore to auth0 and waits for it on a background task, then reads
 * the user's role from the profile to pick the privileges it saves. Every finishing path runs
 * Clear, which empties the password and turns the login button back on. Listeners learn the result
 * from the LoginAttempted, LoginSuccessful and LoginFailed events.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Logging;
using Newtonsoft.Json.Linq;
using Synovia.Core.Login;
using Synovia.Core.Tasks;
using Synovia.MaintenanceTool.Views;
using Xamarin.Forms;

namespace Synovia.MaintenanceTool.ViewModels
{
    public class LoginViewModel : BaseViewModel, ILoginViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger<LoginViewModel>();

        private readonly ITaskFactory taskFactory;
        private readonly IAuth0 auth0;
        private readonly ILoginUtility loginUtility;
        private readonly INavigation navigation;
        private readonly IPageFactory pageFactory;
        private readonly ContactViewModel contactViewModel;

        /// <summary>
        /// Each assignment re-runs the email check and raises a change for ValidEmail. It raises
        /// none for Username itself.
        /// </summary>
        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                // Regex.IsMatch throws on a null string, so the value must not be null.
                ValidEmail = IsValidEmail(value);
                OnPropertyChanged(nameof(ValidEmail));
            }
        }
        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Set only through the Username setter here. Its public setter raises no change
        /// notification.
        /// </summary>
        public bool ValidEmail { get; set; }

        public LoginError LoginError
        {
            get { return loginError; }
            set
            {
                loginError = value;
                OnPropertyChanged(nameof(LoginError));
            }
        }

        public bool LoginEnabled
        {
            get { return loginEnabled; }
            set
            {
                loginEnabled = value; 
                OnPropertyChanged(nameof(LoginEnabled));
            }
        }

        /// <summary>
        /// Starts with a logging delegate, so the event always has at least one handler, even
        /// before anyone subscribes.
        /// </summary>
        public event EventHandler<EventArgs> LoginSuccessful = delegate
        {
            Log.Debug("LoginSuccessful invoked..");
        };

        public event EventHandler<EventArgs> LoginFailed = delegate
        {
            Log.Debug("LoginFailed invoked..");
        };

        private string username;
        private string password;
        private LoginError loginError;
        private bool loginEnabled;

        public LoginViewModel(
            IAuth0 auth0, 
            ITaskFactory taskFactory, 
            INavigation navigation,
            ILoginUtility loginUtility, 
            IPageFactory pageFactory, 
            ContactViewModel contactViewModel)
        {
            this.taskFactory = taskFactory;
            this.auth0 = auth0;
            this.navigation = navigation;
            this.loginUtility = loginUtility;
            this.pageFactory = pageFactory;
            this.contactViewModel = contactViewModel;

            // Starts enabled. DoLogin and DoGuestLogin switch it off, and Clear switches it back
            // on.
            LoginEnabled = true;
        }

        /// <summary>
        /// Each read builds a new Command object.
        /// </summary>
        public ICommand LoginCommand => new Command(DoLogin);
        public ICommand ForgotPasswordCommand => new Command(RequestNewPassword);
        public ICommand ContactSynoviaCommand => new Command(NavigateToContact);
        public ICommand GuestLoginCommand => new Command(DoGuestLogin);

        /// <summary>
        /// Grants guest rights at once, with no auth0 call, and reports success synchronously on
        /// the caller's thread.
        /// </summary>
        private void DoGuestLogin()
        {
            LoginAttempted?.Invoke(this, EventArgs.Empty);

            LoginEnabled = false;
            // Guest rights are the only place the second argument is true. Compare the
            // authenticated path, which passes false.
            loginUtility.SaveUsagePrivileges(false, true);
            LoginSuccessful?.Invoke(this, EventArgs.Empty);
            LoginError = LoginError.NoError;

            Clear();  
        }

        #region login
        /// <summary>
        /// The wait and the outcome run on a task from taskFactory, so the events and LoginError
        /// change may fire off the calling thread.
        /// </summary>
        private void DoLogin()
        {
            LoginAttempted?.Invoke(this, EventArgs.Empty);

            LoginEnabled = false;
            // A release of the semaphore within 8 seconds counts as success. Its initial count of
            // 0 means nothing passes before auth0 releases it.
            var loginTimeout = TimeSpan.FromSeconds(8);
            var loginAttempt = new SemaphoreSlim(0);
            auth0.Login(Username, Password, loginAttempt);
            // Checked right after Login is started. If there is no connection, NoInternetAccess
            // wins even though the login call was already made.
            var connection = auth0.IsConnectionAlive();
            taskFactory.StartNew(async () =>
            {
                if (connection)
                {
                    // WaitAsync returns false on timeout, which leads to the LoginFailed error.
                    if (await loginAttempt.WaitAsync(loginTimeout).ConfigureAwait(false))
                    {
                        // Released but with a role of NoAccess, the attempt still fails, as
                        // NoAccessPrivilege.
                        var userAccess = UserHasApplicationPrivileges();
                        if (userAccess != UsageRight.NoAccess)
                        {
                            // The first argument is true only for the "admin" role. The guest flag
                            // stays false.
                            loginUtility.SaveUsagePrivileges(userAccess == UsageRight.Admin, false);
                            LoginSuccessful?.Invoke(this, EventArgs.Empty);
                            LoginError = LoginError.NoError;
                            Clear(); 
                        }
                        else
                        {
                            LoginFailed?.Invoke(this, EventArgs.Empty);
                            LoginError = LoginError.NoAccessPrivilege;
                            Clear(); 
                        }
                    }
                    else
                    {
                        LoginFailed?.Invoke(this, EventArgs.Empty);
                        LoginError = LoginError.LoginFailed;
                        Clear(); 
                    }
                }
                else
                {
                    LoginFailed?.Invoke(this, EventArgs.Empty);
                    LoginError = LoginError.NoInternetAccess;
                    Clear();  
                }
            });
    
        }

        #endregion
        /// <summary>
        /// Runs at the end of every login path, so the password never outlives an attempt and the
        /// button comes back.
        /// </summary>
        private void Clear()
        {
            Password = string.Empty;
            LoginEnabled = true;
        }

        private void RequestNewPassword()
        {
            // Sends Username as typed, without checking ValidEmail first.
            auth0.Recover(Username);
        }

        private void NavigateToContact()
        {
            // The push is not awaited, so the command returns before navigation finishes.
            navigation.PushAsyncSingle(CreateContactPage())
                .Forget();
        }

        private Page CreateContactPage()
        {
            return pageFactory.CreatePage<ContactPage, ContactViewModel>(contactViewModel);
        }

        private enum UsageRight
        {
            NoAccess,
            User,
            Admin
        }

        /// <summary>
        /// Reads profile.serviceRoles.mobileMaintenance. A missing key leads to a null access that
        /// throws, and the catch turns that into NoAccess.
        /// </summary>
        private UsageRight UserHasApplicationPrivileges()
        {
            Log.Debug("Check if user has access to Mobile Maintenance");
            try
            {
                var serviceRoles = auth0.GetUserProfile().GetValue("serviceRoles");
                var accessRights = serviceRoles["mobileMaintenance"].Value<string>();
                // The match is exact and case-sensitive. "admin" gives Admin, while "Admin" or
                // "guest" gives NoAccess.
                switch (accessRights)
                {
                    case "user":
                        return UsageRight.User;
                    case "admin":
                        return UsageRight.Admin;
                    default:
                        return UsageRight.NoAccess;
                }
            }
            catch (Exception)
            {
                Log.Debug("Reading access rights failed - default to not access rights.");
                return UsageRight.NoAccess;
            }
        }

        private bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Has no default handler, unlike the two events above, so it can be null; the ?. guards
        /// against that.
        /// </summary>
        public event EventHandler<EventArgs> LoginAttempted;
    }
}
