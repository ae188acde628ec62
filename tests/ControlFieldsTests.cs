using System;
using System.Collections.Generic;
using System.Linq;
using MesaUtilities;
using Xunit;
using ZenreZo;

// WinForms under Mono is not safe to start from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ControlFieldsTests
    {
        [Fact]
        public void GetControlsGivesTheValuesByFieldIdAndMarksAnEmptyRequiredField()
        {
            Control_Fields form = new Control_Fields();
            form.LoadControls(new List<FieldInformation>
            {
                new FieldInformation { Label = "Name", FieldId = "name", DataType = "Text", Value = "Smith v. Jones" },
                new FieldInformation { Label = "Billable", FieldId = "billable", DataType = "YesNo", Value = "True" },
                new FieldInformation { Label = "Opened", FieldId = "opened", DataType = "Date", Value = "2026-03-01T00:00:00" },
                new FieldInformation { Label = "Closed", FieldId = "closed", DataType = "Date" },
                new FieldInformation { Label = "Notes", FieldId = "notes", DataType = "Memo", Required = true },
            });

            string error;
            Dictionary<string, string> values = form.GetControls(out error).ToDictionary(x => x.Key, x => x.Value);

            Assert.Equal("Smith v. Jones", values["name"]);
            Assert.Equal("True", values["billable"]);
            Assert.Equal("2026-03-01T00:00:00", values["opened"]);
            Assert.Equal("", values["closed"]);
            Assert.Equal("", values["notes"]);
            Assert.Equal("Not all required fields have value.", error);

            form.Controls.Find("notes", true)[0].Text = "Conflict check done";
            values = form.GetControls(out error).ToDictionary(x => x.Key, x => x.Value);

            Assert.Equal("Conflict check done", values["notes"]);
            Assert.Null(error);
        }
    }
}
