namespace PelviVia.app.api.sendHistory;

public static class VMSendHistory
{
    /// <summary>
    /// Both bounds are inclusive; a null bound leaves that side open.
    /// </summary>
    public class VMList
    {
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
