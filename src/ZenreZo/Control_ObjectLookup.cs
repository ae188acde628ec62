/*
 * A two-part picker: cbObjectTypes chooses a numeric object type, and cbObjects searches objects
 * of that type through WordRequestManager suggestions, holding the chosen object's Guid and name.
 * _objectType, _objectId and _objectName together form the Value. _isUserText tells the text
 * handlers whether the latest change came from the user, so every code path that rewrites Text
 * clears it first. Typing restarts a timer that opens the list after a pause or refreshes its
 * suggestions while it is open, and opening the list queries the service. Committing a choice,
 * losing focus or changing the type raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using MesaUtilities;
using Domain;

namespace ZenreZo
{
    public partial class Control_ObjectLookup : UserControl
    {
        /// <summary>
        /// The type last stored through SetObjectType. GetValue, SetEnabled and getObjectsData read
        /// this field, while the ObjectType getter reads the combo instead.
        /// </summary>
        private int _objectType;
        /// <summary>
        /// Guid.Empty with an empty name means no object is chosen.
        /// </summary>
        private Guid _objectId;
        private string _objectName;

        private CBKeyValuePairCollection _dropdownItems;

        /// <summary>
        /// Raised when the type changes and when an object choice is committed. SetValue does not
        /// raise it.
        /// </summary>
        public event EventHandler ValueChanged;

        public Control_ObjectLookup()
        {
            InitializeComponent();

            // The items come from LoadObjectTypes as FieldInformation, shown by Label and valued
            // by ObjectType.
            cbObjectTypes.DisplayMember = "Label";
            cbObjectTypes.ValueMember = "ObjectType";

            // Object items are CBKeyValuePair, whose Key holds the Guid string and whose Value
            // holds the shown name.
            cbObjects.ValueMember = "Key";
            cbObjects.DisplayMember = "Value";
            // The object box stays disabled until a type above 0 is set.
            cbObjects.Enabled = false;
        }

        #region Methods
        /// <summary>
        /// Focus goes to the object box when it is usable, and otherwise to the type box.
        /// </summary>
        public void SetFocus()
        {
            if (cbObjects.Enabled)
            {
                cbObjects.Select();
                cbObjects.SelectAll();
            }
            else
            {
                cbObjectTypes.Select();
            }
        }

        private void FireValueChanged()
        {
            if (ValueChanged != null)
            {
                // Off the UI thread the event is raised asynchronously through the delegate's
                // BeginInvoke. On the UI thread it is raised directly.
                if (this.InvokeRequired)
                {
                    ValueChanged.BeginInvoke(this, new EventArgs(), null, null);
                }
                else
                {
                    ValueChanged(this, new EventArgs());
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread. cbObjects_TextChanged replaces
        /// it while it is running.
        /// </summary>
        private Timer autocompleteTimer = new Timer();
        /// <summary>
        /// The last value passed to SetEnabled.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Runs once after the 1 second pause when the list is closed. Opening the list raises the
        /// DropDown handler, which loads the suggestions.
        /// </summary>
        void DelayDropDown(object sender, EventArgs e)
        {
            if (_isUserText)
            {
                cbObjects.DroppedDown = true;
            }
            autocompleteTimer.Stop();
        }

        /// <summary>
        /// Runs once after the 0.5 second pause while the list is open. It queries again with the
        /// current text and swaps in the new items.
        /// </summary>
        void AutoComplete(object sender, EventArgs e)
        {
            if (_isUserText)
            {
                int cursorPos = cbObjects.SelectionStart;
                string cText = cbObjects.Text;

                // Marks the following Text and selection changes as the code's own, and the flag
                // is set back true at the end.
                _isUserText = false;

                string search = cText;
                // An empty text is sent as "*". getObjectsData skips the service only for an
                // exactly empty query, so "*" still queries.
                if (search == "")
                {
                    search = "*";
                }

                CBKeyValuePair[] items = getObjectsData(search);

                cbObjects.Items.Clear();
                cbObjects.Items.AddRange(items);

                // The typed text and caret are saved before the item list is replaced and restored
                // after it.
                cbObjects.Text = cText;
                // The caret is clamped to the text. For example, with text "ab" and a saved
                // position of 5, it is placed at 2.
                if (cursorPos <= cText.Length)
                {
                    cbObjects.SelectionStart = cursorPos;
                }
                else
                {
                    cbObjects.SelectionStart = cText.Length;
                }
                cbObjects.SelectionLength = 0;
                _isUserText = true;
            }
            autocompleteTimer.Stop();
        }

        void OpenAutoComplete(object sender, EventArgs e)
        {
            if (_isUserText)
            {
                string cText = cbObjects.Text;
                int cursorPos = cbObjects.SelectionStart;

                _isUserText = false;

                CBKeyValuePairCollection items = new CBKeyValuePairCollection();

                foreach (CBKeyValuePair item in _dropdownItems)
                {
                    if (item.Value.IndexOf(cText, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        items.Add(item);
                    }
                }

                cbObjects.Items.Clear();
                cbObjects.Items.AddRange(items.ToArray());

                cbObjects.Text = cText;
                if (cursorPos <= cText.Length)
                {
                    cbObjects.SelectionStart = cursorPos;
                }
                else
                {
                    cbObjects.SelectionStart = cText.Length;
                }
                cbObjects.SelectionLength = 0;
                _isUserText = true;
            }
            autocompleteTimer.Stop();
        }

        private void cbObjectTypes_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // The cast needs SelectedValue to hold a boxed int.
            int selectedObjectType = (int)cbObjectTypes.SelectedValue;

            // Picking the type that is already stored does nothing and raises no event.
            if (selectedObjectType != _objectType)
            {
                cbObjects.Items.Clear();

                _isUserText = false;
                cbObjects.Text = string.Empty;
                // SetValue with a fresh NameGuidType clears the id and name. It also assigns that
                // object's Type through ObjectType, which moves the type combo, so the chosen type
                // is assigned again next.
                SetValue(new NameGuidType());

                ObjectType = selectedObjectType;

                // Types of 0 or below keep the object box disabled.
                if (_objectType > 0)
                {
                    cbObjects.Enabled = true;
                }
                else
                {
                    cbObjects.Enabled = false;
                }

                FireValueChanged();
            }
        }

        /// <summary>
        /// Wired to TextUpdate. Each edit restarts the wait, so suggestions load only after typing
        /// pauses.
        /// </summary>
        private void cbObjects_TextChanged(object sender, EventArgs e)
        {
            if (autocompleteTimer.Enabled)
            {
                // A running timer is stopped and replaced, so a pending tick from the previous
                // keystroke never fires.
                autocompleteTimer.Stop();
                autocompleteTimer = new Timer();
            }
            // A timer stopped by its tick is reused, so its last handler goes before one is added.
            autocompleteTimer.Tick -= DelayDropDown;
            autocompleteTimer.Tick -= AutoComplete;

            // Clearing the text closes the list and empties the items, with the flag off around
            // the Clear.
            if (cbObjects.Text.Length == 0)
            {
                cbObjects.DroppedDown = false;
                _isUserText = false;
                cbObjects.Items.Clear();
                _isUserText = true;
            }
            else
            {
                if (_isUserText)
                {
                    string cText = cbObjects.Text;
                    int cursorPos = cbObjects.SelectionStart;

                    if (!cbObjects.DroppedDown)
                    {
                        // Example: with the list closed, DelayDropDown runs 1000 ms after the last
                        // edit. With it open, AutoComplete runs after 500 ms.
                        autocompleteTimer.Interval = 1000;
                        autocompleteTimer.Tick += DelayDropDown;
                        autocompleteTimer.Start();
                    }
                    else
                    {
                        autocompleteTimer.Interval = 500;
                        autocompleteTimer.Tick += AutoComplete;
                        autocompleteTimer.Start();
                    }

                    // The text and caret are written back with the flag off, then the flag is
                    // re-armed for the next keystroke.
                    _isUserText = false;
                    cbObjects.Text = cText;
                    if (cursorPos <= cText.Length)
                    {
                        cbObjects.SelectionStart = cursorPos;
                    }
                    else
                    {
                        cbObjects.SelectionStart = cText.Length;
                    }
                    cbObjects.SelectionLength = 0;
                    _isUserText = true;
                }
                else
                {
                    // A change made by code is ignored here, and the flag is reset so the next
                    // change counts as the user's.
                    _isUserText = true;
                }
            }
        }

        /// <summary>
        /// Also wired to LostFocus. A selected item's Key must be a Guid string for the constructor
        /// at the next step, and an empty Key resets the value to Guid.Empty and an empty name.
        /// </summary>
        private void cbObjects_SelectionChangeCommitted(object sender, EventArgs e)
        {
            if (cbObjects.SelectedIndex > -1)
            {
                CBKeyValuePair selectedObject = (CBKeyValuePair)cbObjects.SelectedItem;

                if (selectedObject != null)
                {
                    if (!string.IsNullOrEmpty(selectedObject.Key))
                    {
                        _objectId = new Guid(selectedObject.Key);
                        _objectName = selectedObject.Value;
                    }
                    else
                    {
                        _objectId = new Guid();
                        _objectName = string.Empty;
                    }

                    if (cbObjects.Items.Count >= 1)
                    {
                        FireValueChanged();
                    }
                }
            }
            // After a commit, text changes count as the code's until the next key press.
            _isUserText = false;
        }

        private void cbObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking an item rewrites the text, and this keeps that rewrite from being taken as
            // typing.
            _isUserText = false;
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// A "Select..." entry is inserted at the front of the caller's own list, and only when the
        /// list has items. Passing the same list twice therefore adds two placeholders.
        /// </summary>
        public void LoadObjectTypes(List<FieldInformation> objectTypes)
        {
            try
            {
                cbObjectTypes.BeginUpdate();
                if (!MesaUtilsBase.CollectionIsNullOrEmpty(objectTypes))
                {
                    objectTypes.Insert(0, new FieldInformation { Label = "Select..." });
                }
                this.cbObjectTypes.DataSource = objectTypes;
            }
            finally
            {
                // EndUpdate runs even if binding the DataSource throws.
                cbObjectTypes.EndUpdate();
            }
        }

        public int ObjectType
        {
            // Reads the combo's SelectedValue, with -1 passed to ParseInteger as the fallback, so
            // it can differ from _objectType.
            get { return GetObjectType(); }
            set { SetObjectType(value); }
        }

        public int GetObjectType()
        {
            return MesaUtilsBase.ParseInteger(cbObjectTypes.SelectedValue, -1);
        }

        public void SetObjectType(int objectType)
        {
            _objectType = objectType;
            cbObjectTypes.SelectedValue = objectType;

            // Enabling depends on the value the combo reports after the assignment, not on the
            // argument.
            cbObjects.Enabled = ObjectType > 0;
        }

        public FieldInformation GetSelectedObjectType()
        {
            // Null when nothing is selected.
            return cbObjectTypes.SelectedItem as FieldInformation;
        }

        public string LookupText
        {
            get { return GetText(); }
            set { SetText(value); }
        }

        public string GetText()
        {
            return cbObjects.Text;
        }

        public void SetText(string value)
        {
            // Clears the flag, so this assignment is not treated as user typing.
            _isUserText = false;
            cbObjects.Text = value;
        }

        /// <summary>
        /// Hidden from the designer's property grid and from code serialization, so the value is
        /// only set at run time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public NameGuidType Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// A new object is built on each call from the three fields. The type comes from
        /// _objectType, not from the combo.
        /// </summary>
        public NameGuidType GetValue()
        {
            NameGuidType result = new NameGuidType();
            result.Type = _objectType;
            result.GuidId = _objectId;
            result.Name = _objectName;

            return result;
        }

        public void SetValue(NameGuidType nameGuidType)
        {
            _objectId = nameGuidType.GuidId;
            _objectName = nameGuidType.Name;
            // Assigning ObjectType also moves the type combo and enables or disables the object
            // box.
            this.ObjectType = nameGuidType.Type;

            _isUserText = false;
            cbObjects.Items.Clear();
            cbObjects.Text = String.Empty;

            // The object box gets one item only when both a type above 0 and an id are present.
            // For example, an empty name with a set Guid shows the Guid string as the item text.
            if (this.ObjectType > 0 && _objectId != Guid.Empty)
            {
                string name = string.IsNullOrEmpty(_objectName) ? _objectId.ToString() : _objectName;
                cbObjects.Items.Add(new CBKeyValuePair(_objectId.ToString(), name));
                cbObjects.SelectedIndex = 0;
            }
        }

        public bool IsEnabled
        {
            get { return GetEnabled(); }
            set { SetEnabled(value); }
        }

        public bool GetEnabled()
        {
            return _isEnabled;
        }

        public void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            // Enabling turns the object box back on only when a type above 0 is stored. Disabling
            // turns both boxes off.
            if (enabled)
            {
                if (_objectType > 0)
                {
                    cbObjects.Enabled = true;
                }
                cbObjectTypes.Enabled = true;
            }
            else
            {
                cbObjects.Enabled = false;
                cbObjectTypes.Enabled = false;
            }
        }

        #endregion

        /// <summary>
        /// Returns an empty array for an empty query without calling the service. Otherwise each
        /// suggestion becomes a pair of its ItemId and the Value of its first Description entry.
        /// </summary>
        private CBKeyValuePair[] getObjectsData(string query)
        {
            List<CBKeyValuePair> searchItems = new List<CBKeyValuePair>();

            if (query != "")
            {                
                ListItem[] items = WordRequestManager.Instance.GetSuggestions(_objectType, query, -1, 0);

                if (!MesaUtilsBase.CollectionIsNullOrEmpty(items))
                {
                    foreach (ListItem item in items)
                    {
                        searchItems.Add(new CBKeyValuePair()
                        {
                            Key = item.ItemId,
                            Value = item.Description[0].Value
                        });
                    }
                }
            }

            return searchItems.ToArray();
        }

        /// <summary>
        /// True when the latest text change came from the user's keys. Code paths set it false
        /// before they rewrite Text and true after.
        /// </summary>
        private bool _isUserText = true;

        private void cbObjects_DropDownOpened(object sender, EventArgs e)
        {
            int cursorPos = cbObjects.SelectionStart;
            string cText = cbObjects.Text;

            string search = cText;
            // The caret at 0 or an empty text both search "*". For example, "abc" with the caret
            // at 0 loads the full list, while the caret at 3 searches "abc".
            if (cursorPos == 0)
            {
                search = "*";
            }
            if (search == "")
            {
                search = "*";
            }

            CBKeyValuePair[] items = getObjectsData(search);

            cbObjects.Items.Clear();
            cbObjects.Items.AddRange(items);

            _isUserText = false;
            cbObjects.Text = cText;
            if (cursorPos <= cText.Length)
            {
                cbObjects.SelectionStart = cursorPos;
            }
            else
            {
                cbObjects.SelectionStart = cText.Length;
            }
            cbObjects.SelectionLength = 0;

            // The wait cursor, if any, is put back to the default once the items are loaded.
            Cursor.Current = Cursors.Default;
            _isUserText = true;
        }

        private void cbObjects_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character keys, including Backspace, raise KeyPress after KeyDown, so typed text
            // ends up marked as the user's.
            _isUserText = true;
        }

        private void cbObjects_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete raises no KeyPress, so it is marked as the user's here. Other keys such as
            // arrows clear the flag, and only a following KeyPress sets it again.
            if (e.KeyData == Keys.Delete)
            {
                _isUserText = true;
            }
            else
            {
                _isUserText = false;
            }
        }

        private void cbObjects_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // Closing the list with empty text drops its items. If that fails, the selection
                // is reset first and the items are cleared again.
                if (cbObjects.Text == "")
                {
                    cbObjects.Items.Clear();
                }
            }
            catch (Exception)
            {
                cbObjects.SelectedIndex = -1;
                cbObjects.Items.Clear();
            }
        }
    }
}
