namespace rentaLix.ViewModels
{
    public enum Page_Event_Tab_View
    {
        SubscriptionPage,
        EditUserDetailsPage,
        DetailsPersonalPage,
        DetailsTackPage,
        DetailsHorsePage,
        DetailsPetPage,
        DetailsToolPage
    }
}
