namespace LanroLin.Model
{
    /// <summary>
    /// One shop activity. In the app's list, Url names the Firebase database that holds the
    /// activity's address and _IP is the server address last read from it; in Firebase's "Domain"
    /// list, Url is that server address.
    /// </summary>
    public class ActivityPlace
    {
        public string ID { get; set; }
        public string Url { get; set; }
        public string _IP { get; set; }
    }
}
