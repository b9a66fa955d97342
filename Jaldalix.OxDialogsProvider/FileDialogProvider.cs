/*
 * Wraps the WPF open and save file dialogs so both share one filter string and one start folder
 * under the user's documents folder. The constructor makes sure that folder exists. GetFile and
 * SetFile each build a fresh dialog and return the chosen path, or null when the user cancels.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Jaldalix.OxDialogsProvider
{
    public class FileDialogProvider : IFileDialogProvider
    {
        private readonly string _initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WireBender");
        private readonly string _filter;

        public FileDialogProvider(string filter, string initialDirectoryName = "")
        {
            // An empty initialDirectoryName leaves the path as the documents folder itself.
            _initialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), initialDirectoryName);
            _filter = filter;
            // Creates the start folder if needed. Nothing happens when it already exists.
            Directory.CreateDirectory(_initialDirectory);
        }

        public string GetFile()
        {
            var dialog = new OpenFileDialog {Filter = _filter, InitialDirectory = _initialDirectory};

            // ShowDialog returns a nullable bool. Only true means the user confirmed a file.
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }

        public string SetFile()
        {
            // Only picks a path; no file is written here.
            var dialog = new SaveFileDialog { Filter = _filter, InitialDirectory = _initialDirectory };

            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }
    }

    public interface IFileDialogProvider
    {
        string GetFile();
        string SetFile();
    }
}
