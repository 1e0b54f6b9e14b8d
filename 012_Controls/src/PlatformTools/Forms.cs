using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using PlatformTools.ext;
using ReaderTepl;
using UspdController;

namespace PlatformTools
{
    public static class NativeMethods
    {
        /// <summary>
        /// Windows XP (NT 5.1 and 5.2).
        /// </summary>
        public static bool IsXP => Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1;
    }

    /// <summary>
    /// Общие части диалогов: окно и панель кнопок OK и Отмена.
    /// </summary>
    internal static class DialogParts
    {
        /// <summary>
        /// A fixed-size modal window centred on its owner.
        /// </summary>
        public static void SetupDialog(Form form, string title, Size clientSize)
        {
            form.Text = title;
            form.ClientSize = clientSize;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Docks a strip with OK and Отмена at the bottom of the form; they are its Accept and
        /// Cancel buttons. Returns the OK button.
        /// </summary>
        public static Button AddOkCancel(Form form)
        {
            var panel = new Panel { Dock = DockStyle.Bottom, Size = new Size(form.ClientSize.Width, 36) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(75, 23) };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Size = new Size(75, 23) };
            ok.Location = new Point(form.ClientSize.Width - 166, 6);
            cancel.Location = new Point(form.ClientSize.Width - 83, 6);
            ok.Anchor = cancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return ok;
        }
    }

    /// <summary>
    /// Вставка ресурсов в места учета по типам ресурсов базы.
    /// </summary>
    public static class PlaceInsertResourcesForm
    {
        /// <summary>
        /// Offers the database's resource types; OK gives every point a resource of each checked
        /// type it lacks, with the groups and parameters the type describes.
        /// </summary>
        public static void Show(Node[] nodes)
        {
            DictionariesNode dictionaries = Utils.Navigator.FindDictonarys(nodes[0]);
            using (var form = new Form())
            {
                DialogParts.SetupDialog(form, "Вставить ресурсы", new Size(320, 300));
                var types = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
                types.Items.AddRange(dictionaries.TypesResource.ChildNod.OfType<TypeResource>().ToArray());
                var label = new Label { Dock = DockStyle.Top, Height = 24, Text = "Типы ресурсов для выбранных мест учета:", TextAlign = ContentAlignment.MiddleLeft };
                DialogParts.AddOkCancel(form);
                form.Controls.Add(label);
                form.Controls.Add(types);
                types.BringToFront();
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                foreach (Node node in nodes)
                {
                    foreach (TypeResource type in types.CheckedItems)
                    {
                        if (node.Resource.Any(r => r.Type == type))
                        {
                            continue;
                        }
                        Resource resource = node.NewResource(type);
                        foreach (TypeResourceGroup groupType in type.TypeResourceGroups.OfType<TypeResourceGroup>())
                        {
                            ResourceGroup group = resource.NewResourceGroup(groupType);
                            foreach (TypeResourceParameter parameterType in groupType.TypeResourceParameter.OfType<TypeResourceParameter>())
                            {
                                group.NewResourceParametr(parameterType);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Шаблоны мест учета: shows the point's structure, saves it as a pattern file in the
    /// template folder and applies a saved pattern to the point.
    /// </summary>
    public class PlacePaternEditForm : Form
    {
        /// <summary>
        /// The ending of pattern file names in the template folder.
        /// </summary>
        public const string PaternExtension = ".pattern.xml";

        private readonly Node node;
        private readonly ImageList images;
        private readonly string templatePath;
        private readonly TreeView structure;
        private readonly TextBox paternName;
        private readonly ListBox paterns;

        public PlacePaternEditForm(Node node, ImageList images, string templatePath)
        {
            this.node = node;
            this.images = images;
            this.templatePath = templatePath;
            Text = "Шаблон места учета: " + node.DisplayName;
            ClientSize = new Size(560, 400);
            MinimumSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            structure = new TreeView { Location = new Point(8, 8), Size = new Size(320, 384), HideSelection = false };
            structure.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            var nameLabel = new Label { Text = "Имя шаблона:", Location = new Point(336, 8), Size = new Size(216, 18) };
            paternName = new TextBox { Location = new Point(336, 28), Size = new Size(216, 20), Text = node.Name };
            var saveButton = new Button { Text = "Сохранить как шаблон", Location = new Point(336, 54), Size = new Size(216, 23) };
            saveButton.Click += SaveButton_Click;
            var listLabel = new Label { Text = "Шаблоны:", Location = new Point(336, 88), Size = new Size(216, 18) };
            paterns = new ListBox { Location = new Point(336, 108), Size = new Size(216, 222), IntegralHeight = false };
            var applyButton = new Button { Text = "Применить к месту учета", Location = new Point(336, 338), Size = new Size(216, 23) };
            applyButton.Click += ApplyButton_Click;
            var closeButton = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel, Location = new Point(477, 369), Size = new Size(75, 23) };
            foreach (Control control in new Control[] { nameLabel, paternName, saveButton, listLabel })
            {
                control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            }
            paterns.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            applyButton.Anchor = closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.AddRange(new Control[] { structure, nameLabel, paternName, saveButton, listLabel, paterns, applyButton, closeButton });
            CancelButton = closeButton;
            ReadPaterns();
        }

        /// <summary>
        /// Fills the tree with the node and its subtree; a node shows its icon's key when the list
        /// has it, else the stock image of its type.
        /// </summary>
        public void CreatePatern(NodeConfig node, ImageList images)
        {
            structure.ImageList = images;
            structure.BeginUpdate();
            structure.Nodes.Clear();
            structure.Nodes.Add(CreateTreeNode(node, images));
            structure.ExpandAll();
            structure.EndUpdate();
        }

        private static System.Windows.Forms.TreeNode CreateTreeNode(NodeConfig node, ImageList images)
        {
            var treeNode = new System.Windows.Forms.TreeNode(node.DisplayName) { Tag = node };
            IconNodeConfig icon = node as IconNodeConfig ?? (node as IconNodeConfig.IFriendlyIconConfig)?.GetIconConfig();
            if (icon != null && images != null && images.Images.ContainsKey(icon.GetIconListName()))
            {
                treeNode.ImageKey = treeNode.SelectedImageKey = icon.GetIconListName();
            }
            else
            {
                treeNode.ImageIndex = treeNode.SelectedImageIndex = ConfigTreeNode.GetImageIndex(node.typ, 0);
            }
            foreach (NodeConfig child in node.ChildNod)
            {
                treeNode.Nodes.Add(CreateTreeNode(child, images));
            }
            return treeNode;
        }

        /// <summary>
        /// Lists the pattern files of the template folder by name.
        /// </summary>
        private void ReadPaterns()
        {
            paterns.Items.Clear();
            foreach (string file in Directory.GetFiles(templatePath, "*" + PaternExtension).OrderBy(f => f))
            {
                string name = Path.GetFileName(file);
                paterns.Items.Add(name.Substring(0, name.Length - PaternExtension.Length));
            }
        }

        private string GetPaternFile(string name) => Path.Combine(templatePath, name + PaternExtension);

        /// <summary>
        /// Writes the point's structure (its ToXml) under the entered name.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            string name = paternName.Text.Trim();
            if (name.Length == 0)
            {
                GuiHelper.ShowDialog("Введите имя шаблона.", false);
                return;
            }
            node.ToXml().Save(GetPaternFile(name));
            ReadPaterns();
            paterns.SelectedItem = name;
        }

        /// <summary>
        /// Adds copies of the chosen pattern's children to the point; the references they hold
        /// are found by id in the point's database.
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            if (paterns.SelectedItem == null)
            {
                GuiHelper.ShowDialog("Выберите шаблон.", false);
                return;
            }
            XElement patern = XElement.Load(GetPaternFile((string)paterns.SelectedItem));
            var known = new Dictionary<int, NodeConfig>();
            Utils.Navigator.ReqursiveLoop(Utils.Navigator.FindBDNode(node), (NodeConfig n) =>
            {
                if (n.id != 0)
                {
                    known[n.id] = n;
                }
            });
            foreach (XElement child in patern.Elements("node"))
            {
                node.AddChild(NodeConfig.FromXml(child, id => known.TryGetValue(id, out NodeConfig found) ? found : null));
            }
            CreatePatern(node, images);
        }
    }

    /// <summary>
    /// Групповое редактирование мест учета: name, address and place type of each point in a grid.
    /// </summary>
    public class PlaceComplexEditForm : Form
    {
        private readonly Node[] nodes;
        private readonly DataGridView grid;

        public PlaceComplexEditForm(Node[] nodes)
        {
            this.nodes = nodes;
            DialogParts.SetupDialog(this, "Редактирование мест учета", new Size(600, 320));
            FormBorderStyle = FormBorderStyle.Sizable;
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Name", HeaderText = "Наименование" });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Address", HeaderText = "Адрес" });
            var typeColumn = new DataGridViewComboBoxColumn { Name = "TypePlace", HeaderText = "Тип места учета" };
            typeColumn.Items.AddRange(Utils.Navigator.FindDictonarys(nodes[0]).TypesPlace.ChildNod.OfType<TypePlaceNode>().ToArray());
            grid.Columns.Add(typeColumn);
            foreach (Node node in nodes)
            {
                grid.Rows.Add(node.Name, node.Address, node.TypePlace);
            }
            Button ok = DialogParts.AddOkCancel(this);
            ok.Click += Ok_Click;
            Controls.Add(grid);
            grid.BringToFront();
        }

        /// <summary>
        /// Writes each row back to its point.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            grid.EndEdit();
            for (int i = 0; i < nodes.Length; i++)
            {
                DataGridViewRow row = grid.Rows[i];
                nodes[i].Name = Convert.ToString(row.Cells["Name"].Value).Trim();
                nodes[i].Address = Convert.ToString(row.Cells["Address"].Value).Trim();
                nodes[i].TypePlace = row.Cells["TypePlace"].Value as TypePlaceNode;
            }
        }
    }

    /// <summary>
    /// Добавление приборов в конфигурации: a device type and serial numbers given as a list or
    /// as a first number and a count.
    /// </summary>
    public static class ConnectInsertDevicesForm
    {
        /// <summary>
        /// OK adds a device of the chosen type for each serial number to every configuration.
        /// </summary>
        public static void Show(ConnectConfigNode[] nodes)
        {
            DictionariesNode dictionaries = Utils.Navigator.FindDictonarys(nodes[0]);
            using (var form = new Form())
            {
                DialogParts.SetupDialog(form, "Добавить приборы", new Size(360, 330));
                var typeLabel = new Label { Text = "Тип прибора:", Location = new Point(8, 12), Size = new Size(100, 18) };
                var type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(112, 8), Size = new Size(240, 21) };
                type.Items.AddRange(dictionaries.TypesDevice.ChildNod.OfType<TypeDevice>().ToArray());
                if (type.Items.Count > 0)
                {
                    type.SelectedIndex = 0;
                }
                var byList = new RadioButton { Text = "Серийные номера (по одному в строке):", Location = new Point(8, 38), Size = new Size(344, 20), Checked = true };
                var list = new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Location = new Point(24, 60), Size = new Size(328, 150) };
                var byRange = new RadioButton { Text = "Диапазон номеров:", Location = new Point(8, 218), Size = new Size(344, 20) };
                var firstLabel = new Label { Text = "Первый номер:", Location = new Point(24, 246), Size = new Size(100, 18) };
                var first = new NumericUpDown { Maximum = 999999999999m, Location = new Point(128, 242), Size = new Size(140, 20) };
                var countLabel = new Label { Text = "Количество:", Location = new Point(24, 272), Size = new Size(100, 18) };
                var count = new NumericUpDown { Minimum = 1, Maximum = 10000, Location = new Point(128, 268), Size = new Size(80, 20) };
                DialogParts.AddOkCancel(form);
                form.Controls.AddRange(new Control[] { typeLabel, type, byList, list, byRange, firstLabel, first, countLabel, count });
                if (form.ShowDialog() != DialogResult.OK || !(type.SelectedItem is TypeDevice deviceType))
                {
                    return;
                }
                var serials = new List<string>();
                if (byList.Checked)
                {
                    serials.AddRange(list.Lines.Select(l => l.Trim()).Where(l => l.Length > 0));
                }
                else
                {
                    for (int i = 0; i < count.Value; i++)
                    {
                        serials.Add((first.Value + i).ToString("0"));
                    }
                }
                foreach (ConnectConfigNode configuration in nodes)
                {
                    foreach (string serial in serials)
                    {
                        configuration.NewDevice(deviceType.id).Numbe = serial;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Загрузка файла в УСПД: the structure or the firmware, sent through UspdController to the
    /// concentrator's address.
    /// </summary>
    public static class UspdUploadForm
    {
        /// <summary>
        /// Shows the structure file the caller wrote and uploads it as the struct file.
        /// </summary>
        public static void ShowStructure(USPDNode node, string xmlPath)
        {
            byte[] data = File.ReadAllBytes(xmlPath);
            var text = new TextBox
            {
                Name = "structureText",
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Dock = DockStyle.Fill,
                Text = Encoding.GetEncoding(1251).GetString(data)
            };
            Show(node, "Загрузка структуры УСПД", string.Format("Файл структуры: {0} ({1} байт)", xmlPath, data.Length), text, USPD.FileType.Struct, data);
        }

        /// <summary>
        /// Reads the firmware file, shows its size and uploads it; a file that cannot be read is
        /// reported and nothing is sent.
        /// </summary>
        public static void ShowFirmware(USPDNode node, string hexPath)
        {
            byte[] data = USPD.Utils.GetFileContent(USPD.FileType.Firmware, hexPath, out string error);
            if (data == null)
            {
                GuiHelper.ShowDialog(error, true);
                return;
            }
            Show(node, "Загрузка прошивки УСПД", string.Format("Файл прошивки: {0}\r\nРазмер прошивки: {1} байт", hexPath, data.Length), null, USPD.FileType.Firmware, data);
        }

        /// <summary>
        /// The upload window: what is sent, an upload button, its progress and its result.
        /// </summary>
        private static void Show(USPDNode node, string title, string info, Control content, USPD.FileType type, byte[] data)
        {
            using (var form = new Form())
            {
                DialogParts.SetupDialog(form, title, new Size(520, content == null ? 130 : 420));
                var infoLabel = new Label { Dock = DockStyle.Top, Height = 36, Text = string.Format("УСПД: {0}\r\n{1}", node.PriorityIP, info) };
                var bottom = new Panel { Dock = DockStyle.Bottom, Size = new Size(form.ClientSize.Width, 66) };
                var progress = new ProgressBar { Location = new Point(8, 6), Size = new Size(504, 16), Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
                var status = new Label { Name = "statusLabel", Location = new Point(8, 24), Size = new Size(504, 36), Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
                var upload = new Button { Name = "uploadButton", Text = "Загрузить", Location = new Point(354, 38), Size = new Size(75, 23), Anchor = AnchorStyles.Right | AnchorStyles.Top };
                var close = new Button { Text = "Закрыть", DialogResult = DialogResult.Cancel, Location = new Point(437, 38), Size = new Size(75, 23), Anchor = AnchorStyles.Right | AnchorStyles.Top };
                status.Width = 340;
                bottom.Controls.AddRange(new Control[] { progress, status, upload, close });
                form.CancelButton = close;
                form.Controls.Add(bottom);
                form.Controls.Add(infoLabel);
                if (content != null)
                {
                    form.Controls.Add(content);
                    content.BringToFront();
                }
                upload.Click += delegate
                {
                    string error = null;
                    new UiBackgroundProcess(form, delegate
                    {
                        try
                        {
                            Upload(node, type, data, (sent, total) => form.BeginInvoke(new Action(() => progress.Value = total > 0 ? (int)(100L * sent / total) : 0)));
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                        }
                    }, delegate
                    {
                        upload.Enabled = close.Enabled = false;
                        status.Text = "Загрузка...";
                    }, delegate
                    {
                        upload.Enabled = close.Enabled = true;
                        progress.Value = error == null ? 100 : 0;
                        status.Text = error == null ? "Файл загружен в УСПД." : "Ошибка загрузки: " + error;
                    }, title, true);
                };
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Connects to the concentrator (its repeats and timeout are the node's), sends the file
        /// and disconnects.
        /// </summary>
        private static void Upload(USPDNode node, USPD.FileType type, byte[] data, Action<int, int> progress)
        {
            var connection = new USPD.Connection(node.PriorityIP) { ResendMaximum = node.MaxRepeat, AckTimeout = node.TimeOutSend };
            if (!connection.Connect())
            {
                throw new USPD.TransactException("УСПД " + node.PriorityIP + " не отвечает");
            }
            try
            {
                connection.SendFile(type, data, progress);
            }
            finally
            {
                connection.InternalDisconnect();
            }
        }
    }

    /// <summary>
    /// Задания опроса: the polling tasks of the resource parameters of the nodes shown, a row a
    /// task with its parameter, type, start, period and next run, as the configuration holds them.
    /// </summary>
    public class TaskBrowser : Control
    {
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        private readonly Timer timer = new Timer { Interval = 1000 };
        /// <summary>
        /// The reader that polls the database. The tasks it actually runs and their state come
        /// with the reader; the rows show the configuration's tasks.
        /// </summary>
        private DirectReador reader;

        public TaskBrowser()
        {
            list.Columns.Add("Параметр", 260);
            list.Columns.Add("Задание", 70);
            list.Columns.Add("Активно", 60);
            list.Columns.Add("Начало", 130);
            list.Columns.Add("Период, с", 70);
            list.Columns.Add("Следующий запуск", 130);
            Controls.Add(list);
            timer.Tick += (sender, e) => UpdateNextRuns();
        }

        /// <summary>
        /// Takes the reader of the nodes' database.
        /// </summary>
        public void Ready(DirectReador reader, bool value)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Lists the tasks of the resource parameters under the nodes and of those that the
        /// devices' parameters under them feed.
        /// </summary>
        public void ShowTasks(NodeConfig[] nodes, NodeConfig.TypeNodeConfig type, bool value)
        {
            var parameters = new List<ResourceParameter>();
            foreach (NodeConfig node in nodes)
                Utils.Navigator.ReqursiveLoop(node, (NodeConfig n) =>
                {
                    ResourceParameter parameter = n as ResourceParameter ?? (n as DeviceParametr)?.PointNod?.ResourceParameter;
                    if (parameter != null && !parameters.Contains(parameter))
                        parameters.Add(parameter);
                });
            list.BeginUpdate();
            list.Items.Clear();
            foreach (ResourceParameter parameter in parameters)
            {
                foreach (var task in parameter.ParametrTasks.tsk)
                {
                    list.Items.Add(new ListViewItem(new[]
                    {
                        ParameterNames.Path(parameter),
                        EnumHelper<TaskTypes>.FriendlyName(task.Key),
                        task.Value.Activ ? "да" : "нет",
                        task.Value.DateStart == DateTime.MinValue ? string.Empty : task.Value.DateStart.ToString("dd.MM.yyyy HH:mm:ss"),
                        task.Value.Period.ToString(),
                        string.Empty
                    }) { Tag = task.Value });
                }
            }
            UpdateNextRuns();
            list.EndUpdate();
        }

        /// <summary>
        /// The next runs follow the clock until Suspend.
        /// </summary>
        public void Resume()
        {
            UpdateNextRuns();
            timer.Start();
        }

        public void Suspend()
        {
            timer.Stop();
        }

        /// <summary>
        /// An active task runs at its start and then every period: the first of these times not
        /// yet past.
        /// </summary>
        private void UpdateNextRuns()
        {
            DateTime now = DateTime.Now;
            foreach (ListViewItem item in list.Items)
            {
                var task = (TaskItem)item.Tag;
                DateTime next = task.DateStart;
                if (next < now && task.Period > 0)
                    next = next.AddSeconds(Math.Ceiling((now - next).TotalSeconds / task.Period) * task.Period);
                string text = task.Activ && next >= now ? next.ToString("dd.MM.yyyy HH:mm:ss") : string.Empty;
                if (item.SubItems[5].Text != text)
                    item.SubItems[5].Text = text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace PlatformTools.Import.Excel
{
    /// <summary>
    /// Вставка мест учета из Excel: rows copied from a sheet (tab-separated: name, address)
    /// become new points of the chosen place type under the node.
    /// </summary>
    public class PasteDialog : Form
    {
        private readonly Node node;
        private readonly TextBox rows;
        private readonly ComboBox type;

        /// <summary>
        /// source: text to start with (the caller passes none).
        /// </summary>
        public PasteDialog(Node node, object source)
        {
            this.node = node;
            DialogParts.SetupDialog(this, "Вставить из Excel", new Size(480, 340));
            var hint = new Label { Text = "Строки из Excel (наименование, адрес):", Location = new Point(8, 8), Size = new Size(300, 18) };
            var paste = new Button { Text = "Из буфера обмена", Location = new Point(332, 4), Size = new Size(140, 23) };
            paste.Click += delegate
            {
                if (Clipboard.ContainsText())
                {
                    rows.Text = Clipboard.GetText();
                }
            };
            rows = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Location = new Point(8, 32),
                Size = new Size(464, 230),
                Text = Convert.ToString(source)
            };
            var typeLabel = new Label { Text = "Тип места учета:", Location = new Point(8, 274), Size = new Size(120, 18) };
            type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(132, 270), Size = new Size(340, 21) };
            type.Items.AddRange(Utils.Navigator.FindDictonarys(node).TypesPlace.ChildNod.OfType<TypePlaceNode>().ToArray());
            if (type.Items.Count > 0)
            {
                type.SelectedIndex = 0;
            }
            Button ok = DialogParts.AddOkCancel(this);
            ok.Click += Ok_Click;
            Controls.AddRange(new Control[] { hint, paste, rows, typeLabel, type });
        }

        /// <summary>
        /// Adds a point for each non-empty row: the first column is its name, the second its
        /// address.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e)
        {
            foreach (string line in rows.Lines)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                string address = cells.Length > 1 ? cells[1].Trim() : string.Empty;
                node.AddChild(new Node(cells[0].Trim(), address, type.SelectedItem as TypePlaceNode));
            }
        }
    }
}

namespace PlatformTools.Export.XML
{
    /// <summary>
    /// Выгрузка конфигурации места учета в XML.
    /// </summary>
    public static class ExportElectroForm
    {
        /// <summary>
        /// Asks for a file and writes the point's ToXml there, under a root element naming the
        /// database.
        /// </summary>
        public static void Show(BDNode bdNode, Node node)
        {
            using (var dialog = new SaveFileDialog
            {
                Title = "Экспорт места учета в XML",
                AddExtension = true,
                DefaultExt = "xml",
                Filter = "Файлы XML|*.xml|Все файлы|*.*",
                FileName = node.Name + ".xml",
                InitialDirectory = Environment.CurrentDirectory,
                OverwritePrompt = true
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                new XDocument(new XElement("database", new XAttribute("name", bdNode.Name), node.ToXml())).Save(dialog.FileName);
            }
        }
    }
}
