/*
 * Carries a message and phone number; the one-argument constructor sets only Msg.
 */
namespace LanroLin.Model
{
    public class Support
    {
        public Support() { }
        public Support(string msg)
        {
            Msg = msg;
        }
        public string Msg { get; set; }
        public string Phone { get; set; }
    }
}
