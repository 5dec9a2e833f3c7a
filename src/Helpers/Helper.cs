namespace WPFExcelReport.Helpers
{
    using System;

    public static class Helper
    {
        /// <summary>
        /// Today's date as yyyy-MM-dd, and its year, month and day.
        /// </summary>
        public static void GetDate(ref string date, ref string year, ref string month, ref string day)
        {
            DateTime today = DateTime.Today;
            date = today.ToString("yyyy-MM-dd");
            year = today.ToString("yyyy");
            month = today.ToString("MM");
            day = today.ToString("dd");
        }
    }
}
