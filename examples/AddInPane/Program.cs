// Plays the add-in's pane, which Word would host: the object lookup asks the server stand-in for
// suggestions as text is typed, and Save shows the values of the fields form or its message.
//   xvfb-run -a dotnet run --project examples/AddInPane
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Domain;
using MesaUtilities;
using ServerStandIn;
using ZenreZo;

namespace AddInPane
{
    /// <summary>
    /// Builds a single window that hosts the object lookup above the fields form, with a Save
    /// button and a read-only box that shows the result of each save.
    /// </summary>
    public static class Program
    {
        private const int ClientType = 5;
        private const int MatterType = 6;

        [STAThread]
        public static void Main()
        {
            InMemoryServer server = new InMemoryServer();
            foreach (string name in new[] { "Smith & Co", "Smithers Ltd", "Jones plc", "Brown Holdings" })
            {
                server.AddObject(ClientType, name);
            }
            foreach (string name in new[] { "Smith v. Jones", "Estate of Brown", "Jones lease" })
            {
                server.AddObject(MatterType, name);
            }
            // This is set after the server is seeded and before any control is made, so code that
            // reaches the server through WordRequestManager.Instance finds these objects.
            WordRequestManager.Instance = new WordRequestManager(server);

            // With CatchException, an exception thrown on the UI thread goes to this handler
            // instead of ending the program. Windows Forms requires the mode to be set before the
            // first window is created, which is why this comes before the Form below.
            Application.ThreadException += CustomExceptionHandler.OnThreadException;
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Form pane = new Form { Text = "Document fields", ClientSize = new Size(460, 640) };
            Control_ObjectLookup lookup = new Control_ObjectLookup { Location = new Point(10, 10), Width = 440 };
            // Each entry gives the lookup one object type and the label shown for it, and only
            // Label and ObjectType are set.
            lookup.LoadObjectTypes(new List<FieldInformation>
            {
                new FieldInformation { Label = "Client", ObjectType = ClientType },
                new FieldInformation { Label = "Matter", ObjectType = MatterType }
            });

            Control_Fields fields = new Control_Fields { Location = new Point(10, 45), Size = new Size(440, 420) };
            // Each entry sets FieldId, Label and DataType, and some also set a starting Value. The
            // date is given in the sortable "s" format, "Summary" is the only Required field, and
            // "Stage" has no DataType but lists drop-down pairs of shown text and stored value.
            fields.LoadControls(new List<FieldInformation>
            {
                new FieldInformation { Label = "Title", FieldId = "title", DataType = "Text", Value = "Engagement letter" },
                new FieldInformation { Label = "Letter date", FieldId = "date", DataType = "Date", Value = DateTime.Today.ToString("s") },
                new FieldInformation { Label = "Sent at", FieldId = "sent", DataType = "DateTime" },
                new FieldInformation { Label = "Hours", FieldId = "hours", DataType = "Number" },
                new FieldInformation { Label = "Signed", FieldId = "signed", DataType = "YesNo" },
                new FieldInformation
                {
                    Label = "Stage", FieldId = "stage",
                    DropDownValues = new[] { new DropDownValue { DisplayText = "Draft", Value = "D" }, new DropDownValue { DisplayText = "Final", Value = "F" } }
                },
                new FieldInformation { Label = "Summary", FieldId = "summary", DataType = "Memo", Required = true },
                new FieldInformation { Label = "Web page", FieldId = "url", DataType = "URL" },
                new FieldInformation { Label = "Related", FieldId = "related", DataType = "Lookup" },
                new FieldInformation { Label = "Attachment", FieldId = "file", DataType = "File" },
                new FieldInformation { Label = "Reviewed by", FieldId = "label", DataType = "Label" }
            });

            TextBox output = new TextBox { Location = new Point(10, 505), Size = new Size(440, 125), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            Button save = new Button { Text = "Save", Location = new Point(10, 470) };
            save.Click += (sender, e) =>
            {
                string error;
                // GetControls hands back the collected pairs and reports any problem through
                // error.
                CBKeyValuePairCollection values = fields.GetControls(out error);
                NameGuidType chosen = lookup.Value;
                // A non-null error is shown on its own. Otherwise the box shows one "lookup = name
                // guid" line, followed by one "key = value" line for each pair, in the order the
                // collection holds them.
                output.Text = error ?? string.Join(Environment.NewLine, new[] { "lookup = " + chosen.Name + " " + chosen.GuidId }.Concat(values.Select(x => x.Key + " = " + x.Value)));
            };

            pane.Controls.AddRange(new Control[] { lookup, fields, save, output });
            // Run blocks until the window is closed, so Main ends only then.
            Application.Run(pane);
        }
    }
}
