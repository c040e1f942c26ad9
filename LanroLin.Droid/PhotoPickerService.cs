using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using LanroLin.Droid;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using System.Resources;

[assembly: Dependency(typeof(PhotoPickerService))]

namespace LanroLin.Droid
{
    public class PhotoPickerService : IPhotoPickerService
    {
        /// <summary>
        /// The chooser is started before the completion source is created, so the result handler
        /// must find it set by the time a picture returns.
        /// </summary>
        public Task<Stream> GetImageStreamAsync()
        {
            // Define the Intent for getting images
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);

            // Start the picture-picker activity
            MainActivity.Instance.StartActivityForResult(
                Intent.CreateChooser(intent, "Select Picture"),
                MainActivity.PickImageId);

            // Save the TaskCompletionSource object as a MainActivity property
            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();

            // Return Task object
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }
}
