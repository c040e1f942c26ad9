/*
 * Declares file operations keyed by a keyword string: write, check, read, delete.
 */
namespace LanroLin
{
    public interface IFileService
    {
        string WriteUserFile(string info, string keyword);
        bool IsFileExist(string keyword);
        string GetUserFile(string keyword);
        void DeleteUserFile(string keyword);
    }
}
