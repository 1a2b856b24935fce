namespace IxnoTo.EltaNix.Common
{
    public static class Constants
    {
        /// <summary>
        /// The routes of the app's pages.
        /// </summary>
        public static class PageItems
        {
            public const string MainPage = "MainPage";
            public const string LoginPage = "LoginPage";
            public const string VisitDetailPage = "VisitDetailPage";
        }
    }
}
