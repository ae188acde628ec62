/*
 * Checks that Control_Fields builds one editor per FieldInformation, picked by its data type or
 * drop-down list, and that GetControls reads the editors back as text keyed by FieldId. xUnit
 * creates a new instance of the class for each test, so every test starts from a fresh form that
 * the constructor has filled with eight fields. The helpers find an editor by its FieldId as the
 * control name and turn GetControls into a dictionary. Tests then set editors as a user would and
 * compare the values, the required-field error and the changed-only subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MesaUtilities;
using Xunit;
using ZenreZo;
using ZenreZo.Controls;

// WinForms under Mono is not safe to start from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ControlFieldsTests
    {
        /// <summary>
        /// A new form for each test, because xUnit constructs the class once per test method.
        /// </summary>
        private readonly Control_Fields _form = new Control_Fields();

        public ControlFieldsTests()
        {
            // The set covers every data type used below: Closed has no stored value, Notes is
            // required but empty, and Stage has no DataType but a drop-down list whose stored
            // Value "Discovery" is a display text rather than one of the item values "D" and "T".
            _form.LoadControls(new List<FieldInformation>
            {
                new FieldInformation { Label = "Name", FieldId = "name", DataType = "Text", Value = "Smith v. Jones" },
                new FieldInformation { Label = "Billable", FieldId = "billable", DataType = "YesNo", Value = "True" },
                new FieldInformation { Label = "Opened", FieldId = "opened", DataType = "Date", Value = "2026-03-01T00:00:00" },
                new FieldInformation { Label = "Closed", FieldId = "closed", DataType = "Date" },
                new FieldInformation { Label = "Hours", FieldId = "hours", DataType = "Number", Value = "12.5" },
                new FieldInformation
                {
                    Label = "Stage", FieldId = "stage", Value = "Discovery",
                    DropDownValues = new[] { new DropDownValue { DisplayText = "Discovery", Value = "D" }, new DropDownValue { DisplayText = "Trial", Value = "T" } }
                },
                new FieldInformation { Label = "Site", FieldId = "site", DataType = "URL", Value = "https://example.org" },
                new FieldInformation { Label = "Notes", FieldId = "notes", DataType = "Memo", Required = true },
            });
        }

        /// <summary>
        /// Searches nested controls by name, so an editor must be named after its FieldId; an
        /// unknown id leaves the array empty and [0] throws, failing the test right there.
        /// </summary>
        private Control Editor(string fieldId)
        {
            return _form.Controls.Find(fieldId, true)[0];
        }

        /// <summary>
        /// ToDictionary throws on a repeated key, so a duplicate FieldId coming out of GetControls
        /// fails the test too.
        /// </summary>
        private Dictionary<string, string> Values(out string error, bool changedOnly = false)
        {
            return _form.GetControls(out error, changedOnly).ToDictionary(x => x.Key, x => x.Value);
        }

        [Fact]
        public void EachDataTypeGetsItsEditorAndGetControlsGivesTheValuesByFieldId()
        {
            // Text and URL fields both get a plain TextBox; Memo gets a multiline TextBox.
            Assert.IsType<TextBox>(Editor("name"));
            Assert.IsType<CheckBox>(Editor("billable"));
            Assert.IsType<NullableDateTimePicker>(Editor("opened"));
            Assert.IsType<NumericUpDown>(Editor("hours"));
            Assert.IsType<ComboBox>(Editor("stage"));
            Assert.IsType<TextBox>(Editor("site"));
            Assert.True(Assert.IsType<TextBox>(Editor("notes")).Multiline);
            ((ComboBox)Editor("stage")).SelectedIndex = 1;
            Editor("hours").Text = "12.5";

            string error;
            Dictionary<string, string> values = Values(out error);

            Assert.Equal("Smith v. Jones", values["name"]);
            Assert.Equal("True", values["billable"]);
            Assert.Equal("2026-03-01T00:00:00", values["opened"]);
            // A date field with no stored value reads back as an empty string, not as some default
            // date.
            Assert.Equal("", values["closed"]);
            // The expected text comes from 12.5m.ToString() so it uses the current culture's
            // decimal separator, as the editor's text would.
            Assert.Equal(12.5m.ToString(), values["hours"]);
            Assert.Equal("T", values["stage"]);
            Assert.Equal("https://example.org", values["site"]);
            // The empty required Notes field still appears in the values; this test leaves the
            // error text unchecked.
            Assert.Equal("", values["notes"]);
        }

        [Fact]
        public void StoredNumbersOutside0To100AndADropDownValueOtherThanItsTextReadBackAsStored()
        {
            DropDownValue[] stages = { new DropDownValue { DisplayText = "Discovery", Value = "D" }, new DropDownValue { DisplayText = "Trial", Value = "T" } };
            // The form is loaded a second time; Assert.Null(error) below holds only if the
            // required, empty Notes field from the constructor is no longer checked after this
            // reload.
            _form.LoadControls(new List<FieldInformation>
            {
                new FieldInformation { Label = "Hours", FieldId = "hours", DataType = "Number", Value = "150" },
                new FieldInformation { Label = "Adjustment", FieldId = "adjustment", DataType = "Number", Value = "-20" },
                new FieldInformation { Label = "Stage", FieldId = "stage", Value = "T", DropDownValues = stages, Required = true }
            });

            string error;
            Dictionary<string, string> values = Values(out error);

            Assert.Null(error);
            // Parsing compares by number, so "150" and "150.00" both pass whatever format the
            // editor writes.
            Assert.Equal(150m, decimal.Parse(values["hours"]));
            Assert.Equal(-20m, decimal.Parse(values["adjustment"]));
            Assert.Equal("T", values["stage"]);
            // The stored "T" is matched to an item by value, so the box shows that item's display
            // text.
            Assert.Equal("Trial", Editor("stage").Text);
        }

        [Fact]
        public void AnEmptyRequiredFieldIsMarkedAndChangedOnlyGivesTheChangedValues()
        {
            // Reads the form's private errorProvider field by reflection; renaming that field
            // makes this line throw.
            ErrorProvider marks = (ErrorProvider)typeof(Control_Fields).GetField("errorProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);
            string error;

            // The first read reports the missing required value and marks the Notes editor with
            // "<Label> is required".
            Values(out error);
            Assert.Equal("Not all required fields have value.", error);
            Assert.Equal("Notes is required", marks.GetError(Editor("notes")));

            // Two edits: Notes gets text and Billable is flipped from its loaded "True", so
            // exactly these two differ from what was loaded.
            Editor("notes").Text = "Conflict check done";
            ((CheckBox)Editor("billable")).Checked = false;
            Dictionary<string, string> changed = Values(out error, changedOnly: true);

            Assert.Null(error);
            // Once Notes has a value, the next read clears its mark back to the empty string.
            Assert.Equal("", marks.GetError(Editor("notes")));
            Assert.Equal("Conflict check done", changed["notes"]);
            Assert.Equal("False", changed["billable"]);
            // Name and Site still hold their loaded values, so the changed-only read leaves them
            // out.
            Assert.DoesNotContain("name", changed.Keys);
            Assert.DoesNotContain("site", changed.Keys);
        }
    }
}
