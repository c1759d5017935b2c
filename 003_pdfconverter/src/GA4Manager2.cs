namespace pdfconverter
{
    /// <summary>
    /// Stand-in for the GA4 analytics service, which is not rebuilt: it accepts each event and
    /// sends nothing.
    /// </summary>
    class GA4Manager2
    {
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value)
        {
        }
    }
}
