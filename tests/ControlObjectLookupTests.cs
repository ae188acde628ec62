/*
 * Tests Control_ObjectLookup, a pair of combo boxes in which the user first picks an object type
 * and then types to get matching objects, which come from the server through the static
 * WordRequestManager.Instance. The constructor seeds an in-memory server with three clients and
 * one matter, puts the lookup on a shown form so its window handles exist, finds the two inner
 * boxes by name and loads two object types. The helpers raise the boxes' protected On* methods by
 * reflection, so the control's own handlers run as they would for a real click or key. Suggestions
 * arrive later on the message loop, so the tests pump events while they wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Domain;
using MesaUtilities;
using ServerStandIn;
using Xunit;
using ZenreZo;

namespace Tests
{
    /// <summary>
    /// The object lookup on a shown pane, with WordRequestManager set up on the server stand-in
    /// as the add-in does at start. The user's clicks and keys are raised on the inner boxes.
    /// </summary>
    public class ControlObjectLookupTests : IDisposable
    {
        /// <summary>
        /// Type ids that must match between the objects added to the server and the types loaded
        /// into the lookup.
        /// </summary>
        private const int ClientType = 5;
        private const int MatterType = 6;

        private readonly InMemoryServer _server = new InMemoryServer();
        private readonly Form _pane = new Form();
        private readonly Control_ObjectLookup _lookup = new Control_ObjectLookup();
        private readonly ComboBox _types;
        private readonly ComboBox _objects;
        /// <summary>
        /// Kept so the SetValue test can hand back a stored object by its real id.
        /// </summary>
        private readonly Guid _smithId;

        public ControlObjectLookupTests()
        {
            _smithId = _server.AddObject(ClientType, "Smith & Co");
            _server.AddObject(ClientType, "Smithers Ltd");
            _server.AddObject(ClientType, "Jones plc");
            _server.AddObject(MatterType, "Smith v. Jones");
            // Replaces the static instance for each test; this works only because the assembly
            // turns off parallel test runs, as ControlFieldsTests.cs declares.
            WordRequestManager.Instance = new WordRequestManager(_server);

            _pane.Controls.Add(_lookup);
            // Showing the form creates the controls' handles before the inner boxes are driven.
            _pane.Show();
            // Finds the inner boxes by their control names; a rename makes the lookup throw and
            // the cast fails.
            _types = (ComboBox)_lookup.Controls.Find("cbObjectTypes", true)[0];
            _objects = (ComboBox)_lookup.Controls.Find("cbObjects", true)[0];
            // Two types are loaded, but the type box shows three rows, because the first row is a
            // "Select..." placeholder.
            _lookup.LoadObjectTypes(new List<FieldInformation>
            {
                new FieldInformation { Label = "Client", ObjectType = ClientType },
                new FieldInformation { Label = "Matter", ObjectType = MatterType }
            });
        }

        public void Dispose()
        {
            // Disposing the form disposes the lookup and its boxes with it.
            _pane.Dispose();
        }

        /// <summary>
        /// Raises one of the box's events as the user's action would.
        /// </summary>
        private static void Raise(ComboBox box, string onEvent, EventArgs args)
        {
            // GetMethod with NonPublic finds the protected On* methods; invoking them raises the
            // events as user input does.
            typeof(ComboBox).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { args });
        }

        private void ChooseType(int index)
        {
            // Setting SelectedIndex from code does not raise SelectionChangeCommitted, so the
            // commit is raised by hand afterwards.
            _types.SelectedIndex = index;
            Raise(_types, "OnSelectionChangeCommitted", EventArgs.Empty);
        }

        /// <summary>
        /// Follows a real keystroke: the key press for the last character comes first, then the
        /// text and caret are set, then TextUpdate; an empty text makes Last() throw.
        /// </summary>
        private void Type(string text)
        {
            Raise(_objects, "OnKeyPress", new KeyPressEventArgs(text.Last()));
            _objects.Text = text;
            _objects.SelectionStart = text.Length;
            Raise(_objects, "OnTextUpdate", EventArgs.Empty);
        }

        /// <summary>
        /// Pumps the message loop until at least atLeast suggestions are listed or 5 seconds have
        /// passed, then returns what is there, so a timeout fails on the actual list instead of
        /// hanging.
        /// </summary>
        private string[] Shown(int atLeast)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (_objects.Items.Count < atLeast && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
            }
            // Returns each item's Value, which in these tests is the object's name.
            return _objects.Items.Cast<CBKeyValuePair>().Select(x => x.Value).ToArray();
        }

        [Fact]
        public void TypingListsTheServersSuggestionsOfTheChosenTypeAndCommittingOneSetsTheValue()
        {
            Assert.Equal(new[] { "Select...", "Client", "Matter" }, _types.Items.Cast<FieldInformation>().Select(x => x.Label));
            // The object box stays off until a real type is chosen.
            Assert.False(_objects.Enabled);
            int changes = 0;
            _lookup.ValueChanged += (sender, e) => changes++;

            ChooseType(1);
            Assert.True(_objects.Enabled);
            // Choosing a type already raises ValueChanged once.
            Assert.Equal(1, changes);

            Type("smith");
            // "smith" matches the two clients whatever the case, but not the matter "Smith v.
            // Jones", because only the chosen Client type is searched.
            Assert.Equal(new[] { "Smith & Co", "Smithers Ltd" }, Shown(2));

            _objects.SelectedIndex = 1;
            Raise(_objects, "OnSelectionChangeCommitted", EventArgs.Empty);
            NameGuidType value = _lookup.Value;
            Assert.Equal(ClientType, value.Type);
            Assert.Equal("Smithers Ltd", value.Name);
            // The expected id is fetched from the server's own suggestion for "Smithers" and
            // compared as text.
            Assert.Equal(_server.GetSuggestions(ClientType, "Smithers", -1, 0)[0].ItemId, value.GuidId.ToString());
            // Committing an object raises the second change.
            Assert.Equal(2, changes);

            // Back to the placeholder row: the value is cleared and the lookup turned off.
            ChooseType(0);
            Assert.Equal(Guid.Empty, _lookup.Value.GuidId);
            Assert.False(_objects.Enabled);
        }

        [Fact]
        public void EachPauseInTypingAsksTheServerOnce()
        {
            ChooseType(1);
            foreach (string text in new[] { "smi", "smit", "smith" })
            {
                // Each pass waits until the server has received one more query before the next
                // keystroke, so every text counts as a separate pause.
                int asked = _server.SuggestionQueries.Count;
                Type(text);
                Stopwatch watch = Stopwatch.StartNew();
                while (_server.SuggestionQueries.Count == asked && watch.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                }
            }

            // Exactly three queries, in typing order: one per pause and no repeats.
            Assert.Equal(new[] { "smi", "smit", "smith" }, _server.SuggestionQueries);
            Assert.Equal(new[] { "Smith & Co", "Smithers Ltd" }, Shown(2));
        }

        [Fact]
        public void SetValueShowsAStoredObjectAndIsEnabledTurnsBothBoxes()
        {
            // Setting Value with a stored object selects its type in the first box and shows its
            // name in the second.
            _lookup.Value = new NameGuidType { Type = ClientType, GuidId = _smithId, Name = "Smith & Co" };
            Assert.Equal("Client", _lookup.GetSelectedObjectType().Label);
            Assert.Equal("Smith & Co", _lookup.LookupText);
            Assert.Equal(_smithId, _lookup.Value.GuidId);

            _lookup.IsEnabled = false;
            // IsEnabled switches both inner boxes together.
            Assert.False(_types.Enabled || _objects.Enabled);
            _lookup.IsEnabled = true;
            Assert.True(_types.Enabled && _objects.Enabled);

            _lookup.LookupText = "Jones";
            Assert.Equal("Jones", _lookup.LookupText);
        }
    }
}
