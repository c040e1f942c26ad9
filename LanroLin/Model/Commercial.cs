/*
 * Holds one commercial: its message, a busy flag for placeholder rows, optional image bytes and a
 * description. It turns those bytes, or a bundled file when there are none, into an image source
 * for display.
 */
using Xamarin.Forms;

namespace LanroLin.Model
{
    public class Commercial
    {

     public Commercial()
        {

        }

        public Commercial(string msg)
        {
            Msg = msg;
        }

        public string Msg { get; set; }

        public bool IsBusy { get; set; }

        public byte[] Image { get; set; }

        public string Discription { get; set; }

        private ImageSource myImageSource;
        public ImageSource MyImageSource
        {
            // Each read rebuilds the source from Image, so any value assigned through the setter
            // is replaced on the next get.
            get { return GetImageSource(); }
            set { myImageSource = value; }
        }

        private ImageSource GetImageSource()
        {

            if (Image == null)
            {
                myImageSource = ImageSource.FromFile("heartbeat.png");
            }
            else
            {
                // The factory makes a new stream on every call, so the same bytes can be read
                // again whenever the image reloads.
                myImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(Image));
            }

            return myImageSource;

        }

    }


}
