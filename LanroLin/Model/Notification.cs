/*
 * Holds a notification's ID, texts and user ID. WebServices uses the one-argument constructor to
 * report status replies through Msg.
 */
using Xamarin.Forms;

namespace LanroLin.Model
{
    public class Notification
    {

     public Notification()
        {

        }

        public Notification(string msg)
        {
            Msg = msg;
        }

        public int ID { get; set; }
        public string Msg { get; set; }
        public string Message { get; set; }
        public string User_ID { get; set; }

      
    }


}
