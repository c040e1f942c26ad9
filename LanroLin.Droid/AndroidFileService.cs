/*
 * Keeps text files named by a keyword in the personal documents folder; each method resolves the
 * keyword to a path there, and writing replaces a file's whole content.
 */
using LanroLin.Droid;
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;

[assembly: Dependency(typeof(AndroidFileService))]


namespace LanroLin.Droid
{

    public class AndroidFileService : IFileService
    {
        public void DeleteUserFile(string keyword)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), keyword);
            // IsFileExist combines the path again, but Path.Combine returns a rooted second
            // argument unchanged, so the full path passes through intact.
            if (IsFileExist(path))
            {
                File.Delete(path);
            }
        }

        public string GetUserFile(string keyword)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), keyword);
            // OpenText throws when the file is missing, so callers should check IsFileExist first.
            using (var sr = File.OpenText(path))
            {
                var read = new StringBuilder();
                var line = "";
                // ReadLine drops line breaks, so "a\nb" reads back as "ab", and the newline
                // WriteLine adds is lost.
                while ((line = sr.ReadLine()) != null)
                {
                    read.Append(line);
                }
                return read.ToString();
            }
        }

        public bool IsFileExist(string keyword)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), keyword);
            if (File.Exists(path))
            {
                return true;
            }
            else
                return false;
        }

        public string WriteUserFile(string info, string keyword)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), keyword);
            // CreateText truncates any existing file.
            using (var sw = File.CreateText(path))
            {
                sw.WriteLine(info);
                sw.Close();
            }
            return "ok";
        }
    }
}
