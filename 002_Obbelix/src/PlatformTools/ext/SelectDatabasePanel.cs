using System;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// Поля подключения к серверу базы данных (сервер, порт, база, логин, пароль) с кнопками
    /// OK и Отмена.
    /// </summary>
    public class SelectDatabasePanel : UserControl
    {
        public event EventHandler RequestReady;
        public event EventHandler RequestCanceled;

        public string Host { get => hostBox.Text; set => hostBox.Text = value; }
        public int Port { get => (int)portBox.Value; set => portBox.Value = value; }
        public string Database { get => databaseBox.Text; set => databaseBox.Text = value; }
        public string Login { get => loginBox.Text; set => loginBox.Text = value; }
        public string Password { get => passwordBox.Text; set => passwordBox.Text = value; }
        public bool CancelVisible { get => cancelButton.Visible; set => cancelButton.Visible = value; }

        /// <summary>
        /// Fills the fields; null leaves them as they are.
        /// </summary>
        public void SetConnectionParams(global::Database.ConnectionParameters parameters)
        {
            if (parameters == null)
                return;
            Host = parameters.Host;
            Port = parameters.Port;
            Database = parameters.Database;
            Login = parameters.Login;
            Password = parameters.Password;
        }

        /// <summary>
        /// Copies the fields into the given parameters, or into new ones when it is null.
        /// </summary>
        public global::Database.ConnectionParameters GetConnectionParams(global::Database.ConnectionParameters parameters)
        {
            parameters = parameters ?? new global::Database.ConnectionParameters();
            parameters.Host = Host;
            parameters.Port = Port;
            parameters.Database = Database;
            parameters.Login = Login;
            parameters.Password = Password;
            return parameters;
        }

        /// <summary>
        /// Prepares the panel for a new choice: the server field gets the focus.
        /// </summary>
        public void Reset()
        {
            ActiveControl = hostBox;
        }

        public SelectDatabasePanel()
        {
            int top = 8;
            foreach (var field in new[] { ("Сервер", (Control)hostBox), ("Порт", portBox), ("База данных", databaseBox), ("Логин", loginBox), ("Пароль", passwordBox) })
            {
                Controls.Add(new Label { Text = field.Item1, Location = new Point(8, top + 3), AutoSize = true });
                field.Item2.Location = new Point(90, top);
                field.Item2.Width = 140;
                Controls.Add(field.Item2);
                top += 27;
            }
            portBox.Maximum = ushort.MaxValue;
            passwordBox.UseSystemPasswordChar = true;
            okButton.Location = new Point(74, top + 6);
            cancelButton.Location = new Point(155, top + 6);
            okButton.Click += (sender, e) => RequestReady?.Invoke(this, e);
            cancelButton.Click += (sender, e) => RequestCanceled?.Invoke(this, e);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Size = new Size(240, 180);
        }

        private readonly TextBox hostBox = new TextBox();
        private readonly NumericUpDown portBox = new NumericUpDown();
        private readonly TextBox databaseBox = new TextBox();
        private readonly TextBox loginBox = new TextBox();
        private readonly TextBox passwordBox = new TextBox();
        private readonly Button okButton = new Button { Text = "OK" };
        private readonly Button cancelButton = new Button { Text = "Отмена" };
    }
}
