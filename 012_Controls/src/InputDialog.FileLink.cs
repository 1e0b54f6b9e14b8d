using System;
using System.IO;
using System.Windows.Forms;

internal sealed partial class InputDialog
{
    private sealed partial class FileLinkState
    {
        /// <summary>
        /// Chooses another file, starting in the linked file's folder when it exists; the chosen
        /// file becomes the link and the box's Tag, which the dialog returns.
        /// </summary>
        public void OnLinkBoxClick(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { CheckFileExists = true })
            {
                if (Directory.Exists(LinkedFile.DirectoryName))
                {
                    dialog.InitialDirectory = LinkedFile.DirectoryName;
                }
                if (dialog.ShowDialog(LinkBox.FindForm()) != DialogResult.OK)
                {
                    return;
                }
                LinkedFile = new FileInfo(dialog.FileName);
                LinkBox.Tag = LinkedFile;
                LinkBox.Text = string.Format(".{0} File Selected (Double-Click to Change)", LinkedFile.Extension);
            }
        }
    }
}
