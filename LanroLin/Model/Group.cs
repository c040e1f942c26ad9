using Xamarin.Forms;

namespace LanroLin.Model
{
    public class Group
    {
        public Group()
        {
        }

        public Group(string msg)
        {
            Msg = msg;
        }

        public string Msg { get; set; }

        public bool IsBusy { get; set; }

        public string Group_No { get; set; }

        public string Group_Name { get; set; }

        public byte[] Image { get; set; }

        /// <summary>
        /// When there are no image bytes, the bundled "heartbeat.png" is used, as for products.
        /// </summary>
        public ImageSource ImmageSource
        {
            get
            {
                if (Image == null)
                {
                    return ImageSource.FromFile("heartbeat.png");
                }
                return ImageSource.FromStream(() => new System.IO.MemoryStream(Image));
            }
        }
    }
}
