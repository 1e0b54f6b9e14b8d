/*
 * Settings dialog shown before the main program starts: it loads options from Data\settings.xml
 * into its controls, lets the user choose the built-in or an external database and toggle
 * structure scripts, logging and elevated start, then writes them back. All buttons and the
 * external radio's CheckedChanged share Buttons_Click, which branches on the sender. Launch and
 * save both call Save and close the form only when it returns true; launch also starts
 * IASKUE_lite.exe from the application folder.
 */
using PlatformTools.ext;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Obbelix.Lite
{
    public class LauncherForm : Form
    {
        private readonly XmlSettings settings;
        /// <summary>
        /// Connection for the external database; null until loaded from settings or picked in the
        /// panel.
        /// </summary>
        private Database.ConnectionParameters externalInfo;
        private IContainer components;
        /// <summary>
        /// Logging is switched by renaming one file: index 0 is its name when off, index 1 when on,
        /// so NLogFile(true) is NLog.config.
        /// </summary>
        private readonly string[] FILE_NLOG = new string[2] { "NLog.disabled", "NLog.config" };
        private string NLogFile(bool enabled) => AppPath + FILE_NLOG[(enabled ? 1 : 0)];
        private string NLogPath => AppPath + "Logs\\";
        private void ShowError(string format, params object[] args)
        {
            MessageBox.Show(string.Format(format, args), Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        private string AppPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        private bool Save()
        {
            // External mode without a chosen connection is rejected before anything is written.
            if (useExtarnalRadio.Checked && externalInfo == null)
            {
                ShowError("Параметры подключения к внешней базще данных не выбранны!");
                return false;
            }
            // Flags start empty and are OR-ed: local mode with scripts checked stores only
            // ExecuteScripts, since the disabled box keeps its value.
            LiteSharedTools.DatabaseState state = 0;
            if (useExtarnalRadio.Checked)
                state |= LiteSharedTools.DatabaseState.ExternalDB;
            if (executeScripts.Checked)
                state |= LiteSharedTools.DatabaseState.ExecuteScripts;
            LiteSharedTools.SetShellElevate(settings, enableUAC.Checked);
            LiteSharedTools.SetExternalDatabaseParams(settings, state, externalInfo);

            // The settings file lives in this folder, so it must exist before settings.Save below.
            var dataDir = AppPath + "Data\\";
            try
            {
                if (!Directory.Exists(dataDir))
                    Directory.CreateDirectory(dataDir);
            }
            catch
            {
                ShowError("Нет доступа к папке данных!\r\nПуть: {0}", dataDir);
                return false;
            }

            try
            {
                settings.Save();
            }
            catch
            {
                ShowError("Нет доступа к файлу настроек!\r\nПуть: {0}", settings.FileName);
                return false;
            }
            // Runs only when an NLog file existed at startup and the box differs from disk:
            // checked with no NLog.config renames NLog.disabled to NLog.config, unchecked renames
            // it back.
            if ((enableLogging.Enabled) && (enableLogging.Checked != File.Exists(NLogFile(true))))
                try
                {
                    File.Move(NLogFile(!enableLogging.Checked), NLogFile(enableLogging.Checked));
                }
                catch
                {
                    // A failed rename only warns; Save still returns true, so launch or close goes
                    // ahead.
                    ShowError("Предупреждение! Не удалось изменить параметр логирования, нет доступа к файлу!\r\nПуть: {0}", NLogFile(enableLogging.Checked));
                }
            return true;
        }
        private void Buttons_Click(object sender, EventArgs e)
        {
            if (sender == exitButton)
            {
                Close();
                return;
            }
            // CheckedChanged fires on both check and uncheck, so the three external-only controls
            // follow the radio's state.
            if (sender == useExtarnalRadio)
            {
                externalBaseNotice.Enabled = useExtarnalRadio.Checked;
                selectExternal.Enabled = useExtarnalRadio.Checked;
                executeScripts.Enabled = useExtarnalRadio.Checked;
            }
            if (sender == launchButton)
            {
                if (!Save())
                    return;
                // The process starts only after a successful save, then the form closes through
                // the exit branch.
                Process.Start(AppPath + "IASKUE_lite.exe");
                Buttons_Click(exitButton, e);
                return;
            }
            if (sender == saveButton)
            {
                if (!Save())
                    return;
                Buttons_Click(exitButton, e);
                return;
            }
            if (sender == selectExternal)
            {
                // The carrier is docked over the whole form and stays visible until the panel
                // raises ready or cancel.
                externalDatabasePanel.SetConnectionParams(externalInfo);
                externalDatabasePanel.Reset();
                externalDialogCarrier.Visible = true;
                return;
            }
            if (sender == clearLog)
            {
                try
                {
                    Directory.Delete(NLogPath, true);
                }
                catch
                {
                    ShowError("Нет доступа к папке логов!\r\nПуть: {0}", NLogPath);
                    return;
                }
                clearLog.Enabled = false;
                return;
            }
            if (sender == uacIconButton)
            {
                enableUAC.Checked = !enableUAC.Checked;
                return;
            }
        }
        public LauncherForm()
        {
            InitializeComponent();
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length > 0)
                productNameLabel.Text = ((AssemblyProductAttribute)attributes[0]).Product;

            settings = new XmlSettings(true, AppPath + @"Data\settings.xml");
            externalInfo = LiteSharedTools.GetExternalDatabaseParams(settings, out LiteSharedTools.DatabaseState dbState);
            // Checking the local radio unchecks the external one, whose CheckedChanged disables
            // the external-only controls; when ExternalDB is stored, the designer default
            // (external checked) remains.
            useLoacalRadio.Checked = (dbState & LiteSharedTools.DatabaseState.ExternalDB) != LiteSharedTools.DatabaseState.ExternalDB;
            executeScripts.Checked = (dbState & LiteSharedTools.DatabaseState.ExecuteScripts) == LiteSharedTools.DatabaseState.ExecuteScripts;
            if (externalInfo != null)
                externalBaseNotice.Text = externalInfo.ToString();
            clearLog.Enabled = Directory.Exists(NLogPath);
            enableLogging.Checked = File.Exists(NLogFile(true));
            // The box is usable only if either NLog file exists, which also gates the rename in
            // Save.
            enableLogging.Enabled = enableLogging.Checked || File.Exists(NLogFile(false));

            if (VistaSecurity.Supported)
                VistaSecurity.SetButtonIconUAC(uacIconButton);
            else
                uacIconButton.Visible = false;
            enableUAC.Checked = LiteSharedTools.GetShellElevate(settings);
        }
        private void externalDatabasePanel_RequestCanceled(object sender, EventArgs e)
        {
            externalDialogCarrier.Visible = false;
        }
        private void externalDatabasePanel_RequestReady(object sender, EventArgs e)
        {
            // Hides the overlay first, then stores the new connection and shows its text.
            externalDatabasePanel_RequestCanceled(sender, e);
            externalInfo = externalDatabasePanel.GetConnectionParams(null);
            externalBaseNotice.Text = externalInfo.ToString();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LauncherForm));
            pictureBox1 = new PictureBox();
            productNameLabel = new Label();
            useLoacalRadio = new RadioButton();
            useExtarnalRadio = new RadioButton();
            externalBaseNotice = new TextBox();
            selectExternal = new Button();
            launchButton = new Button();
            exitButton = new Button();
            externalDialogCarrier = new Panel();
            externalDatabasePanel = new SelectDatabasePanel();
            enableLogging = new CheckBox();
            enableUAC = new CheckBox();
            uacIconButton = new Button();
            saveButton = new Button();
            clearLog = new Button();
            executeScripts = new CheckBox();
            ((ISupportInitialize)pictureBox1).BeginInit();
            externalDialogCarrier.SuspendLayout();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new System.Drawing.Point(0, 0);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new System.Drawing.Size(350, 75);
            pictureBox1.TabIndex = 0;
            pictureBox1.TabStop = false;
            // 
            // productNameLabel
            // 
            productNameLabel.Font = new Font("Tahoma", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            productNameLabel.Location = new System.Drawing.Point(0, 66);
            productNameLabel.Name = "productNameLabel";
            productNameLabel.Size = new System.Drawing.Size(350, 18);
            productNameLabel.TabIndex = 1;
            productNameLabel.Text = "<product name>";
            productNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // useLoacalRadio
            // 
            useLoacalRadio.AutoSize = true;
            useLoacalRadio.Location = new System.Drawing.Point(12, 96);
            useLoacalRadio.Name = "useLoacalRadio";
            useLoacalRadio.Size = new System.Drawing.Size(276, 17);
            useLoacalRadio.TabIndex = 2;
            useLoacalRadio.Text = "Использовать встроенный сервер и базу данных";
            useLoacalRadio.UseVisualStyleBackColor = true;
            // 
            // useExtarnalRadio
            // 
            useExtarnalRadio.AutoSize = true;
            useExtarnalRadio.Checked = true;
            useExtarnalRadio.Location = new System.Drawing.Point(12, 123);
            useExtarnalRadio.Name = "useExtarnalRadio";
            useExtarnalRadio.Size = new System.Drawing.Size(259, 17);
            useExtarnalRadio.TabIndex = 3;
            useExtarnalRadio.TabStop = true;
            useExtarnalRadio.Text = "Использовать внешний сервер и базу данных";
            useExtarnalRadio.UseVisualStyleBackColor = true;
            useExtarnalRadio.CheckedChanged += Buttons_Click;
            // 
            // externalBaseNotice
            // 
            externalBaseNotice.Location = new System.Drawing.Point(34, 146);
            externalBaseNotice.Name = "externalBaseNotice";
            externalBaseNotice.ReadOnly = true;
            externalBaseNotice.Size = new System.Drawing.Size(224, 20);
            externalBaseNotice.TabIndex = 4;
            externalBaseNotice.Text = "нет данных";
            // 
            // selectExternal
            // 
            selectExternal.Location = new System.Drawing.Point(264, 145);
            selectExternal.Name = "selectExternal";
            selectExternal.Size = new System.Drawing.Size(75, 22);
            selectExternal.TabIndex = 5;
            selectExternal.Text = "выбрать";
            selectExternal.UseVisualStyleBackColor = true;
            selectExternal.Click += Buttons_Click;
            // 
            // launchButton
            // 
            launchButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            launchButton.ForeColor = Color.Green;
            launchButton.Location = new System.Drawing.Point(6, 262);
            launchButton.Name = "launchButton";
            launchButton.Size = new System.Drawing.Size(80, 23);
            launchButton.TabIndex = 6;
            launchButton.Text = "Запуск";
            launchButton.UseVisualStyleBackColor = true;
            launchButton.Click += Buttons_Click;
            // 
            // exitButton
            // 
            exitButton.ForeColor = Color.Crimson;
            exitButton.Location = new System.Drawing.Point(267, 262);
            exitButton.Name = "exitButton";
            exitButton.Size = new System.Drawing.Size(80, 23);
            exitButton.TabIndex = 7;
            exitButton.Text = "Выход";
            exitButton.UseVisualStyleBackColor = true;
            exitButton.Click += Buttons_Click;
            // 
            // externalDialogCarrier
            // 
            externalDialogCarrier.BackColor = SystemColors.Control;
            externalDialogCarrier.Controls.Add(externalDatabasePanel);
            externalDialogCarrier.Dock = DockStyle.Fill;
            externalDialogCarrier.Location = new System.Drawing.Point(0, 0);
            externalDialogCarrier.Name = "externalDialogCarrier";
            externalDialogCarrier.Size = new System.Drawing.Size(352, 299);
            externalDialogCarrier.TabIndex = 9;
            externalDialogCarrier.Visible = false;
            // 
            // externalDatabasePanel
            // 
            externalDatabasePanel.BackColor = SystemColors.Control;
            externalDatabasePanel.CancelVisible = true;
            externalDatabasePanel.Database = null;
            externalDatabasePanel.Host = "";
            externalDatabasePanel.Location = new System.Drawing.Point(57, 50);
            externalDatabasePanel.Login = "";
            externalDatabasePanel.Name = "externalDatabasePanel";
            externalDatabasePanel.Password = "";
            externalDatabasePanel.Port = 500;
            externalDatabasePanel.Size = new System.Drawing.Size(240, 180);
            externalDatabasePanel.TabIndex = 8;
            externalDatabasePanel.RequestReady += externalDatabasePanel_RequestReady;
            externalDatabasePanel.RequestCanceled += externalDatabasePanel_RequestCanceled;
            // 
            // enableLogging
            // 
            enableLogging.AutoSize = true;
            enableLogging.Location = new System.Drawing.Point(34, 201);
            enableLogging.Name = "enableLogging";
            enableLogging.Size = new System.Drawing.Size(201, 17);
            enableLogging.TabIndex = 10;
            enableLogging.Text = "Включить системное логирование";
            enableLogging.UseVisualStyleBackColor = true;
            // 
            // enableUAC
            // 
            enableUAC.AutoSize = true;
            enableUAC.Location = new System.Drawing.Point(34, 230);
            enableUAC.Name = "enableUAC";
            enableUAC.Size = new System.Drawing.Size(234, 17);
            enableUAC.TabIndex = 11;
            enableUAC.Text = "Запускать под правами администратора";
            enableUAC.UseVisualStyleBackColor = true;
            // 
            // uacIconButton
            // 
            uacIconButton.FlatAppearance.BorderSize = 0;
            uacIconButton.FlatStyle = FlatStyle.System;
            uacIconButton.Font = new Font("Microsoft Sans Serif", 1.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            uacIconButton.Location = new System.Drawing.Point(4, 225);
            uacIconButton.Name = "uacIconButton";
            uacIconButton.Size = new System.Drawing.Size(25, 25);
            uacIconButton.TabIndex = 12;
            uacIconButton.Text = " ";
            uacIconButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            uacIconButton.UseVisualStyleBackColor = true;
            uacIconButton.Click += Buttons_Click;
            // 
            // saveButton
            // 
            saveButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            saveButton.ForeColor = Color.Blue;
            saveButton.Location = new System.Drawing.Point(92, 262);
            saveButton.Name = "saveButton";
            saveButton.Size = new System.Drawing.Size(80, 23);
            saveButton.TabIndex = 13;
            saveButton.Text = "Сохранить";
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += Buttons_Click;
            // 
            // clearLog
            // 
            clearLog.Location = new System.Drawing.Point(264, 197);
            clearLog.Name = "clearLog";
            clearLog.Size = new System.Drawing.Size(75, 22);
            clearLog.TabIndex = 14;
            clearLog.Text = "отчистить";
            clearLog.UseVisualStyleBackColor = true;
            clearLog.Click += Buttons_Click;
            // 
            // executeScripts
            // 
            executeScripts.AutoSize = true;
            executeScripts.Location = new System.Drawing.Point(34, 172);
            executeScripts.Name = "executeScripts";
            executeScripts.Size = new System.Drawing.Size(200, 17);
            executeScripts.TabIndex = 15;
            executeScripts.Text = "Разрешить обновление структуры";
            executeScripts.UseVisualStyleBackColor = true;
            // 
            // LauncherForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(352, 299);
            Controls.Add(externalDialogCarrier);
            Controls.Add(executeScripts);
            Controls.Add(clearLog);
            Controls.Add(saveButton);
            Controls.Add(uacIconButton);
            Controls.Add(enableUAC);
            Controls.Add(enableLogging);
            Controls.Add(exitButton);
            Controls.Add(launchButton);
            Controls.Add(selectExternal);
            Controls.Add(externalBaseNotice);
            Controls.Add(useExtarnalRadio);
            Controls.Add(useLoacalRadio);
            Controls.Add(productNameLabel);
            Controls.Add(pictureBox1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "LauncherForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Настройка параметров запуска";
            ((ISupportInitialize)pictureBox1).EndInit();
            externalDialogCarrier.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        private PictureBox pictureBox1;
        private Label productNameLabel;
        private RadioButton useLoacalRadio;
        private RadioButton useExtarnalRadio;
        private TextBox externalBaseNotice;
        private Button selectExternal;
        private Button launchButton;
        private Button exitButton;
        private PlatformTools.ext.SelectDatabasePanel externalDatabasePanel;
        private Panel externalDialogCarrier;
        private CheckBox enableLogging;
        private CheckBox enableUAC;
        private Button uacIconButton;
        private Button saveButton;
        private Button clearLog;
        private CheckBox executeScripts;
    }
}
