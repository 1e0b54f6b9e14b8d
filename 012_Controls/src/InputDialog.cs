/*
 * Builds a modal form from alternating label/value pairs and picks an editor control for each
 * value's type. It lays the rows out as a label column and an input column, and returns the edited
 * values in input order. Show is the only entry point. The private constructor runs
 * InitializeComponent, which supplies the docked OK/Cancel panel; that panel's height is added to
 * the computed client size. An "AlertInformation" marker moves every later row into a panel hosted
 * by a ControlFilterHost section, which is placed below the rows before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal sealed partial class InputDialog : Form
{
    /// <summary>
    /// Designer container; Dispose releases it only when it is non-null.
    /// </summary>
    private IContainer components;

    private Panel buttonPanel;

    private Button okButton;

    private Button cancelButton;

    /// <summary>
    /// Private, so instances come only from Show, which disposes them in its using block.
    /// </summary>
    private InputDialog()
    {
        InitializeComponent();
    }

    public static object[] Show(string title, object[] items)
    {
        // Pairs are read as items[2i] label and items[2i+1] value, so an odd length would leave
        // the last label without a value.
        if (title == null || items.Length % 2 != 0) throw new ArgumentException();
        // Input size for every row; a "FormWidth" pair can override the width.
        Size size = new Size(150, 23);
        using (InputDialog dialog = new InputDialog())
        {
            dialog.Text = title;
            ControlFilterHost filterHost = null;
            Panel hostPanel = null;
            Panel filteredPanel = null;
            List<Control> inputs = new List<Control>();
            List<Label> labels = new List<Label>();
            // When this is false the form is never shown and the initial values are returned,
            // unless an "InputBoolean" pair turns it on.
            bool showDialog = LayoutHelper.ShowInputDialogs();
            for (int i = 0; i < items.Length / 2; i++)
            {
                string text = items[i * 2].ToString();
                object obj = items[i * 2 + 1];
                if (text == "InputBoolean")
                {
                    showDialog = true;
                    continue;
                }

                if (text == "AlertInformation")
                {
                    hostPanel = new Panel { Parent = dialog, Height = 35 };
                    // Tag stores how many value rows came before the marker; rows with an index at
                    // or above it are placed in filteredPanel.
                    filterHost = new ControlFilterHost { Tag = labels.Count, Parent = hostPanel };
                    filteredPanel = new Panel();
                    filterHost.AddSection(filteredPanel, StringLookup.Get(-1511599463), StringLookup.Get(-1511599436), 0d,
                        null, null, null, null, null, null, null, null);
                    continue;
                }

                if (text == "FormWidth")
                {
                    // The value must be a boxed int, or the cast throws InvalidCastException.
                    size.Width = (int)obj;
                    continue;
                }

                if (text == null)
                    throw new ArgumentNullException("ElementType");

                if (obj is string)
                    inputs.Add(new TextBox { Text = (string)obj });
                else if (obj is int)
                    inputs.Add(new NumericUpDown
                    {
                        Minimum = int.MinValue,
                        Maximum = int.MaxValue,
                        Value = (int)obj
                    });
                else if (obj is bool)
                    inputs.Add(new CheckBox { Checked = (bool)obj, Text = string.Empty });
                else if (obj is DateTime)
                    inputs.Add(new DateTimePicker { Value = (DateTime)obj, Format = DateTimePickerFormat.Long });
                else if (obj.GetType().IsArray)
                {
                    // DropDownList limits the choice to the array's elements; the first is
                    // preselected, and an empty array leaves SelectedItem null.
                    var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    comboBox.Items.AddRange((object[])obj);
                    if (comboBox.Items.Count > 0)
                    {
                        comboBox.SelectedIndex = 0;
                    }

                    inputs.Add(comboBox);
                }
                else if (obj is FileInfo)
                {
                    FileLinkState linkState = new FileLinkState();
                    linkState.LinkedFile = (FileInfo)obj;
                    // Tag holds the FileInfo, so the result loop returns the file instead of the
                    // box text.
                    linkState.LinkBox = new TextBox
                    {
                        Tag = linkState.LinkedFile,
                        ReadOnly = true,
                        Cursor = Cursors.Hand,
                        ForeColor = SystemColors.HotTrack,
                        Text = string.Format(
                            ".{0} File Selected (Double-Click to Change)",
                            linkState.LinkedFile.Extension)
                    };
                    linkState.LinkBox.Font = new Font(
                        linkState.LinkBox.Font,
                        FontStyle.Bold | FontStyle.Italic);
                    linkState.LinkBox.Click += linkState.OnLinkBoxClick;
                    inputs.Add(linkState.LinkBox);
                }
                else
                    throw new InvalidOperationException("Undefined Value");

                // Only value rows reach here, so labels and inputs stay index-aligned; marker
                // pairs add to neither.
                labels.Add(new Label { Text = text + ':', AutoSize = false, TextAlign = ContentAlignment.MiddleLeft });
            }

            // With no value rows, nothing is shown and null is returned.
            if (labels.Count <= 0)
            {
                return null;
            }

            int labelWidth = 0;
            for (int j = 0; j < labels.Count; j++)
            {
                // For example, with Tag 2, rows 0 and 1 go on the form and rows 2 onward go in
                // filteredPanel.
                Control parent = filterHost == null || (int)filterHost.Tag > j ? (Control)dialog : filteredPanel;
                inputs[j].Parent = parent;
                labels[j].Parent = parent;
                if (labelWidth < labels[j].PreferredSize.Width)
                {
                    labelWidth = labels[j].PreferredSize.Width;
                }
            }

            int top = 10;
            int height = 10;
            int hostHeight = 0;
            for (int k = 0; k < labels.Count; k++)
            {
                bool filtered = filterHost != null && (int)filterHost.Tag <= k;
                // On the first filtered row, the host panel is placed at the current top and its
                // 35-pixel height is counted once. Top then restarts at 0, because later rows are
                // positioned inside the filtered panel.
                if (filtered && hostHeight <= 0)
                {
                    hostPanel.Top = top;
                    hostHeight = hostPanel.Height;
                    height += hostHeight;
                    top = 0;
                }

                // Inputs start 20 pixels right of the widest label; filtered inputs are 10 pixels
                // narrower.
                inputs[k].SetBounds(labelWidth + 20, top, size.Width - (filtered ? 10 : 0), size.Height);
                labels[k].SetBounds(10, top, labelWidth + 10, inputs[k].Height);
                // For example, an input 20 pixels high moves the next row down by 30.
                int step = inputs[k].Height + 10;
                top += step;
                height += step;
                if (filtered)
                {
                    hostHeight += step;
                }
            }

            // Width example: a 60-pixel widest label and the default width of 150 give 60 + 150 +
            // 30 = 240.
            dialog.ClientSize = new Size(labelWidth + size.Width + 30, height + dialog.buttonPanel.Height);
            if (filterHost != null)
            {
                // The host spans the form's width, and its height is its own 35 plus every
                // filtered row's step.
                hostPanel.SetBounds(0, hostPanel.Top, dialog.ClientSize.Width, hostHeight);
            }

            // Cancel or closing the form returns null. Values are read before the using block
            // disposes the controls.
            if (showDialog && dialog.ShowDialog() != DialogResult.OK)
            {
                return null;
            }

            // One result per value row, in the order the pairs were given.
            object[] results = new object[inputs.Count];
            for (int l = 0; l < inputs.Count; l++)
            {
                if (inputs[l] is TextBox)
                {
                    TextBox textBox = inputs[l] as TextBox;
                    // A FileInfo row returns its Tag; plain text boxes have no Tag and return
                    // their trimmed text.
                    results[l] = textBox.Tag ?? textBox.Text.Trim();
                }
                else if (inputs[l] is NumericUpDown)
                    results[l] = (int)(inputs[l] as NumericUpDown).Value;
                else if (inputs[l] is CheckBox)
                    results[l] = (inputs[l] as CheckBox).Checked;
                else if (inputs[l] is DateTimePicker)
                    results[l] = (inputs[l] as DateTimePicker).Value;
                else
                    results[l] = (inputs[l] as ComboBox).SelectedItem;
            }

            return results;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The button panel docks to the bottom. AcceptButton and CancelButton make Enter and Escape
    /// close the form with the buttons' DialogResult.
    /// </summary>
    private void InitializeComponent()
    {
        buttonPanel = new Panel();
        okButton = new Button();
        cancelButton = new Button();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        buttonPanel.BorderStyle = BorderStyle.FixedSingle;
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.Location = new Point(0, 228);
        buttonPanel.Name = StringLookup.Get(-1511599168);
        buttonPanel.Size = new Size(284, 34);
        buttonPanel.TabIndex = 0;
        okButton.DialogResult = DialogResult.OK;
        okButton.Font = new Font(StringLookup.Get(-1511592056), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 204);
        okButton.Location = new Point(4, 4);
        okButton.Name = StringLookup.Get(-1511599142);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 1;
        okButton.Text = StringLookup.Get(-1511599121);
        okButton.UseVisualStyleBackColor = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(83, 4);
        cancelButton.Name = StringLookup.Get(-1511599116);
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 0;
        cancelButton.Text = StringLookup.Get(-1511599223);
        cancelButton.UseVisualStyleBackColor = true;
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(284, 262);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedToolWindow;
        Name = StringLookup.Get(-1511599202);
        StartPosition = FormStartPosition.CenterParent;
        Text = StringLookup.Get(-1511599202);
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    private sealed partial class FileLinkState
    {
        /// <summary>
        /// The file this row returns; shared with the Click handler attached to LinkBox.
        /// </summary>
        public FileInfo LinkedFile;

        public TextBox LinkBox;
    }
}
