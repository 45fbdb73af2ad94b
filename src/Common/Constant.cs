/*
 * Names the app's pages; no member has an explicit value, so each takes its list position,
 * ForgotPasswordPage 0 through DetailsToolPage 12.
 */
namespace rentaLix.Common
{
    public static class Constant
    {
        public enum Pages
        {
            ForgotPasswordPage,
            RegistrationPage,
            ResetPasswordPage,
            SubscriptionPage,
            DashBoardPage,
            HomePage,
            LoginPage,
            EditUserDetailsPage,
            DetailsPersonalPage,
            DetailsTackPage,
            DetailsHorsePage,
            DetailsPetPage,
            DetailsToolPage
        }
    }
}
