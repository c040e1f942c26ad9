/*
 * Declares one asynchronous method whose Task yields an image Stream.
 */
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LanroLin
{
    public interface IPhotoPickerService
    {
        Task<Stream> GetImageStreamAsync();
    }
}
