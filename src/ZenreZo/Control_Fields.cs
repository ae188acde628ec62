/*
 * Builds a form of label-and-editor rows from a list of FieldInformation and reads the edited
 * values back. LoadControls disposes the existing child controls, maps each field's DataType
 * through getFieldType to an editor kind, and stacks the rows at absolute positions with a
 * fixed-width label column and editors filling the remaining width. GetControls depends on
 * LoadControls having run: it walks the same stored list, finds each editor by its FieldId name,
 * converts the editor state to a string, and flags empty required fields through the designer's
 * errorProvider. It returns FieldId/value pairs, optionally only those that differ from the loaded
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZenreZo.Models;
using ZenreZo.Controls;
using MesaUtilities;
using System.Drawing;

namespace ZenreZo
{
    public partial class Control_Fields : UserControl
    {
        /// <summary>
        /// Holds the Bottom of the last editor placed. It is written only when a row is added, so
        /// loading an empty list keeps the earlier value (0 at start).
        /// </summary>
        public int FieldsHeight { get; private set; }

        /// <summary>
        /// Pixel width of the label column. PADDING is both the gap between label and editor and
        /// the vertical gap between rows, and RIGHTPADDING is the margin left at the right edge.
        /// </summary>
        private const int LABELWIDTH = 140;
        private const int PADDING = 6;
        private const int RIGHTPADDING = 16;

        /// <summary>
        /// The list passed to the last LoadControls call. GetControls iterates it, so it needs
        /// LoadControls to have run first.
        /// </summary>
        private List<FieldInformation> _Fields;
        private TableLayoutPanel _tableLayoutPanel = new TableLayoutPanel();

        /// <summary>
        /// The designer parts are created first. The table panel is then set up with two percentage
        /// columns, while the field rows themselves are positioned by coordinates in LoadControls.
        /// </summary>
        public Control_Fields()
        {
            InitializeComponent();
            _tableLayoutPanel.Name = "tableLayout";
            _tableLayoutPanel.TabIndex = 0;
            _tableLayoutPanel.Location = new Point(0, 0);
            _tableLayoutPanel.Size = new Size(Width, 0);
            _tableLayoutPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;

            _tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            _tableLayoutPanel.AutoSize = true;

            _tableLayoutPanel.ColumnCount = 2;
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
            _tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
        }

        public void LoadControls(List<FieldInformation> fields)
        {
            // Old editors must go, because GetControls finds editors by name and would otherwise
            // hit earlier rows. They are disposed too, so a reload frees their window handles.
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                // Disposing a child removes it from this collection, so walking from the end keeps
                // the remaining indices valid.
                Controls[i].Dispose();
            }
            Controls.Clear();
            _Fields = fields;

            // Use the full width, less LabelWidth and some padding for the controls
            int x = 0;
            int labelX = x;
            int locX = labelX + LABELWIDTH + PADDING;
            // With the designer width of 299, locX is 0 + 140 + 6 = 146 and controlWidth is 299 -
            // 146 - 16 = 137, so editors start at x = 146 and are 137 wide.
            int controlWidth = Width - locX - RIGHTPADDING;
            int y = 0;

            for (int i = 0; i < fields.Count; i++)
            {
                FieldInformation field = fields[i];

                Control control = null;
                // The default row height. Only MEMO changes it, so each row advances y by 27, or
                // by 76 for a memo.
                int height = 21;

                // Add controls based on DataType                
                switch (getFieldType(field))
                {
                    case CBfieldTypes.DATE:
                        // GetControls treats DateTime.MinValue from this picker as "no date" and
                        // writes back an empty string.
                        control = new NullableDateTimePicker { Format = DateTimePickerFormat.Short, Value = MesaUtilsBase.ParseDate(field.Value) };
                        break;

                    case CBfieldTypes.CHECKBOX:
                        // When DisplayText is empty, the box caption falls back to "Yes". The
                        // stored string is parsed with false given as the fallback.
                        control = new CheckBox { Text = string.IsNullOrEmpty(field.DisplayText) ? "Yes" : field.DisplayText, Checked = MesaUtilsBase.ParseBoolean(field.Value, false), Margin = new Padding(3, 3, 3, 3) };
                        break;

                    case CBfieldTypes.DROPDOWN:
                        ComboBox cbDropDownPickList = new ComboBox();
                        // getFieldType yields DROPDOWN only when DropDownValues holds at least one
                        // item, so the list is non-empty here.
                        cbDropDownPickList.Items.AddRange(field.DropDownValues);
                        cbDropDownPickList.DisplayMember = "DisplayText";
                        cbDropDownPickList.ValueMember = "Value";
                        // The raw stored value is shown as text first. GetControls reads only
                        // SelectedItem, so text that matches no item is returned as an empty
                        // string.
                        cbDropDownPickList.Text = field.Value;
                        // The stored value is an item's Value, which may differ from its text.
                        DropDownValue storedItem = field.DropDownValues.FirstOrDefault(item => item.Value == field.Value);
                        if (storedItem != null)
                        {
                            cbDropDownPickList.SelectedItem = storedItem;
                        }
                        control = cbDropDownPickList;
                        break;

                    case CBfieldTypes.MEMO:
                        TextBox tb = new TextBox();
                        tb.Text = field.Value;
                        tb.Multiline = true;
                        tb.AcceptsReturn = true;
                        // A memo gets 70 pixels, so its label is also 70 high and the next row
                        // starts 76 below.
                        height = 70;
                        control = tb;
                        break;

                    case CBfieldTypes.NUMBER:
                        // The range takes any decimal, so a stored value outside the default 0 to
                        // 100 is kept. The text comes last, after the places that reformat it.
                        control = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 2, Increment = 1, Text = field.Value };
                        break;

                    // Add a default to Textboxes so that we do not have to write them all
                    default:
                    // Every other kind, including the default for values outside the enum, gets a
                    // plain TextBox. The Size given here is replaced by controlWidth and height
                    // once the row is placed.
                    case CBfieldTypes.INVALID:
                    case CBfieldTypes.TEXT:
                    case CBfieldTypes.DATETIME:
                    case CBfieldTypes.RADIO:
                    case CBfieldTypes.LOOKUP:
                    case CBfieldTypes.LABEL:
                    case CBfieldTypes.LINK:
                    case CBfieldTypes.ACTION:
                    case CBfieldTypes.FILE:
                    case CBfieldTypes.URL:
                        control = new TextBox { Text = field.Value, Size = new Size(200, 21) };
                        break;
                }

                // The label and its editor share the same y and height, with the label at labelX
                // and the editor at locX.
                if (control != null)
                {
                    // 1. Add Label
                    Label label = new Label();
                    label.Location = new Point(labelX, y);
                    label.Size = new Size(LABELWIDTH, height);
                    label.Text = field.Label;
                    if (field.Required)
                    {
                        // The marker is added to the label text only. The error text in
                        // GetControls uses field.Label without it.
                        label.Text += " *";
                    }
                    Controls.Add(label);

                    // 2. Add control for editing
                    control.Name = field.FieldId;
                    control.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
                    control.Location = new Point(locX, y);                    
                    control.Size = new Size(controlWidth, height);
                    Controls.Add(control);
                    // Example: two text rows give a first editor from y 0 to 21 and a second
                    // starting at y 27, so FieldsHeight ends at 48.
                    FieldsHeight = control.Bottom;
                    y += height + PADDING;
                }
            }
        }

        /// <summary>
        /// Returns one pair per loaded field, keyed by FieldId. errorMessage is null when every
        /// required field has a value, and the pairs are returned even when it is not.
        /// </summary>
        public CBKeyValuePairCollection GetControls(out string errorMessage, bool changedOnly = false)
        {
            CBKeyValuePairCollection result = new CBKeyValuePairCollection();
            bool IsValid = true;
            string value = string.Empty;

            // Earlier error icons are removed, so only fields still empty in this pass are
            // flagged.
            errorProvider.Clear();
            // Go through the controls and get the values
            foreach (FieldInformation field in _Fields)
            {
                // Find searches nested children too. If no control has this name, indexing the
                // empty result throws.
                Control control = Controls.Find(field.FieldId, true)[0];
                value = string.Empty;

                switch (getFieldType(field))
                {
                    case CBfieldTypes.CHECKBOX:
                        // Always "True" or "False" in this casing, so with changedOnly a loaded
                        // "true" counts as changed.
                        value = (((CheckBox)control).Checked ? "True" : "False");
                        break;

                    case CBfieldTypes.DATE:
                        NullableDateTimePicker dateCtrl = control as NullableDateTimePicker;
                        if (dateCtrl != null)
                        {
                            DateTime dt = dateCtrl.Value;
                            if (dt != DateTime.MinValue)
                            {
                                // The "s" pattern gives yyyy-MM-ddTHH:mm:ss.
                                value = dt.ToString("s");
                            }
                        }
                        break;

                    case CBfieldTypes.NUMBER:
                        // decimal.ToString formats with the current culture.
                        value = ((NumericUpDown)control).Value.ToString();
                        break;

                    case CBfieldTypes.DROPDOWN:
                        // With nothing selected the value stays empty, even if text is typed in
                        // the box.
                        DropDownValue selectedValue = (DropDownValue)((ComboBox)control).SelectedItem;
                        if (selectedValue != null)
                        {
                            value = selectedValue.Value;
                        }
                        break;

                    default:
                        // Text boxes and memos return their Text as is.
                        value = control.Text;
                        break;
                }

                // Check if we need to validate as required
                if (field.Required && string.IsNullOrEmpty(value))
                {
                    IsValid = false;
                    // Required fields are flagged but still added to the result below.
                    errorProvider.SetError(control, field.Label + " is required");
                }

                if (changedOnly)
                {
                    // The comparison is ordinal against the value given at load. For example, an
                    // unchanged text field is left out, while a cleared one is sent as an empty
                    // string.
                    if (value != field.Value)
                    {
                        result.Add(field.FieldId, value);
                    }
                }
                else
                {
                    result.Add(field.FieldId, value);
                }
            }

            // A single generic message is returned, and the per-field details are shown by the
            // error icons.
            errorMessage = IsValid ? null : "Not all required fields have value.";

            return result;
        }

        /// <summary>
        /// The DataType is matched exactly and case-sensitively. Anything else, including null,
        /// becomes DROPDOWN when DropDownValues has items and TEXT otherwise. For example, "date"
        /// in lowercase with no values becomes TEXT.
        /// </summary>
        private CBfieldTypes getFieldType(FieldInformation field)
        {
            switch (field.DataType)
            {
                case "Label":
                    return CBfieldTypes.LABEL;

                case "Date":
                    return CBfieldTypes.DATE;

                case "DateTime":
                    return CBfieldTypes.DATETIME;

                case "Memo":
                    return CBfieldTypes.MEMO;

                case "URL":
                    return CBfieldTypes.URL;

                case "YesNo":
                    return CBfieldTypes.CHECKBOX;

                case "Lookup":
                    return CBfieldTypes.LOOKUP;

                case "File":
                    return CBfieldTypes.FILE;

                case "Number":
                    return CBfieldTypes.NUMBER;
                
                default:
                    if (field.DropDownValues != null && field.DropDownValues.Count() > 0)
                    {
                        return CBfieldTypes.DROPDOWN;
                    }
                    return CBfieldTypes.TEXT;
            }
        }
    }
}
