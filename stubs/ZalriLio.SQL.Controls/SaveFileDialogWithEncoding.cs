// Stand-in for the maker's controls library ZalriLio.SQL.Controls: a save dialog that also asks
// for the text encoding to save with. SaveFileDialog is sealed, so this is a small dialog of its
// own: a file name (typed, or picked with Browse... in the standard save dialog), an encoding
// list and Save/Cancel.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZalriLio.SQL.Shared;

namespace ZalriLio.SQL.Controls
{
    public class SaveFileDialogWithEncoding : Component
    {
        // In the order of EncodingType's values.
        private static readonly string[] EncodingNames = { "UTF-8", "UTF-8 with BOM", "Unicode (UTF-16)", "ASCII" };

        private string fileName = String.Empty;
        private string initialDirectory = String.Empty;
        private string filter = String.Empty;
        private string defaultExt = String.Empty;
        private EncodingType encodingType = EncodingType.UTF8;

        /// <summary>The full name of the file chosen (on entry, the name suggested).</summary>
        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value ?? String.Empty; }
        }

        /// <summary>The folder a name without a folder is taken from.</summary>
        public string InitialDirectory
        {
            get { return this.initialDirectory; }
            set { this.initialDirectory = value ?? String.Empty; }
        }

        /// <summary>The file types offered by Browse..., in SaveFileDialog's form.</summary>
        public string Filter
        {
            get { return this.filter; }
            set { this.filter = value ?? String.Empty; }
        }

        /// <summary>The extension added to a name that has none.</summary>
        public string DefaultExt
        {
            get { return this.defaultExt; }
            set { this.defaultExt = (value ?? String.Empty).TrimStart('.'); }
        }

        /// <summary>The encoding chosen (on entry, the one proposed).</summary>
        public EncodingType EncodingType
        {
            get { return this.encodingType; }
            set { this.encodingType = value; }
        }

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (DialogForm form = new DialogForm(this))
            {
                DialogResult result = form.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    this.fileName = form.ChosenFileName;
                    this.encodingType = (EncodingType)form.EncodingList.SelectedIndex;
                }
                return result;
            }
        }

        /// <summary>The full path for a typed name: rooted in InitialDirectory, with DefaultExt added.</summary>
        private string FullPath(string name)
        {
            if (!Path.IsPathRooted(name) && this.initialDirectory.Length > 0)
                name = Path.Combine(this.initialDirectory, name);
            if (Path.GetExtension(name).Length == 0 && this.defaultExt.Length > 0)
                name = name + "." + this.defaultExt;
            return Path.GetFullPath(name);
        }

        private sealed class DialogForm : Form
        {
            private readonly SaveFileDialogWithEncoding owner;
            private readonly TextBox fileNameBox = new TextBox();
            internal readonly ComboBox EncodingList = new ComboBox();
            internal string ChosenFileName;

            public DialogForm(SaveFileDialogWithEncoding owner)
            {
                this.owner = owner;

                Label fileNameLabel = new Label();
                fileNameLabel.Text = "File &name:";
                fileNameLabel.Location = new Point(12, 15);
                fileNameLabel.AutoSize = true;

                this.fileNameBox.Location = new Point(90, 12);
                this.fileNameBox.Size = new Size(300, 20);
                this.fileNameBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this.fileNameBox.Text = owner.fileName.Length > 0 && !Path.IsPathRooted(owner.fileName) && owner.initialDirectory.Length > 0
                    ? Path.Combine(owner.initialDirectory, owner.fileName) : owner.fileName;

                Button browseButton = new Button();
                browseButton.Text = "&Browse...";
                browseButton.Location = new Point(396, 10);
                browseButton.Size = new Size(80, 23);
                browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                browseButton.Click += new EventHandler(this.BrowseButton_Click);

                Label encodingLabel = new Label();
                encodingLabel.Text = "&Encoding:";
                encodingLabel.Location = new Point(12, 47);
                encodingLabel.AutoSize = true;

                this.EncodingList.DropDownStyle = ComboBoxStyle.DropDownList;
                this.EncodingList.Location = new Point(90, 44);
                this.EncodingList.Size = new Size(160, 21);
                this.EncodingList.Items.AddRange(EncodingNames);
                this.EncodingList.SelectedIndex = (int)owner.encodingType;

                Button saveButton = new Button();
                saveButton.Text = "&Save";
                saveButton.Location = new Point(315, 80);
                saveButton.Size = new Size(75, 23);
                saveButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                saveButton.Click += new EventHandler(this.SaveButton_Click);

                Button cancelButton = new Button();
                cancelButton.Text = "Cancel";
                cancelButton.Location = new Point(401, 80);
                cancelButton.Size = new Size(75, 23);
                cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                cancelButton.DialogResult = DialogResult.Cancel;

                this.Text = "Save As";
                this.ClientSize = new Size(488, 115);
                this.FormBorderStyle = FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.ShowInTaskbar = false;
                this.StartPosition = FormStartPosition.CenterParent;
                this.AcceptButton = saveButton;
                this.CancelButton = cancelButton;
                this.Controls.AddRange(new Control[] { fileNameLabel, this.fileNameBox, browseButton, encodingLabel, this.EncodingList, saveButton, cancelButton });
            }

            private void BrowseButton_Click(object sender, EventArgs e)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    string current = this.fileNameBox.Text.Trim();
                    string folder = current.Length > 0 ? Path.GetDirectoryName(this.owner.FullPath(current)) : this.owner.initialDirectory;
                    dialog.InitialDirectory = folder;
                    dialog.FileName = current.Length > 0 ? Path.GetFileName(current) : String.Empty;
                    dialog.Filter = this.owner.filter;
                    dialog.DefaultExt = this.owner.defaultExt;
                    // Replacing an existing file is asked once, on Save.
                    dialog.OverwritePrompt = false;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        this.fileNameBox.Text = dialog.FileName;
                }
            }

            private void SaveButton_Click(object sender, EventArgs e)
            {
                string name = this.fileNameBox.Text.Trim();
                if (name.Length == 0)
                    return;

                string path;
                try
                {
                    path = this.owner.FullPath(name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (!Directory.Exists(Path.GetDirectoryName(path)))
                {
                    MessageBox.Show(this, "The folder " + Path.GetDirectoryName(path) + " does not exist.", this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (File.Exists(path) && MessageBox.Show(this, path + " already exists.\nDo you want to replace it?", this.Text,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return;

                this.ChosenFileName = path;
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
