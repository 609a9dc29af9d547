/*
 * Drives the configurator's MainForm against the server that ServerJobTests.Program hosts. The
 * Window helper opens the form with a temporary data directory, reaches its private fields,
 * handlers and actions through reflection, and pumps messages until a condition holds. It answers
 * a modal dialog from a timer that must be started before the action that shows the dialog. Tests
 * that edit the configuration first stop the server. Each test then checks both the CConfig model
 * and the tree or property grid.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Galsanor.Comms.Connections;
using Galsanor.Config;
using Galsanor.Core;
using Galsanor.DAS;
using Galsanor.DAS.UI;
using Xunit;
using Action = Crad.Windows.Forms.Actions.Action;

namespace Galsanor.Tests
{
    /// <summary>
    /// The configurator window as the program opens it, on the server that ServerJobTests hosts with the meter
    /// stand-in: its jobs run through the actions and handlers its menus and buttons are bound to. Modal dialogs
    /// are answered from a timer.
    /// </summary>
    [Collection(ConfigTests.ReferenceCollection)]
    public class MainFormTests
    {
        /// <summary>
        /// Owns one form and its hosting program for a test. Dispose detaches the form from the
        /// server channel, closes both, restores the program's data directory and deletes the
        /// temporary one.
        /// </summary>
        private sealed class Window : IDisposable
        {
            public readonly ServerJobTests.Program Program = new ServerJobTests.Program();
            public readonly MainForm Form;
            private readonly string dataDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            /// <summary>
            /// Remembered here so that Dispose can put the program's setting back.
            /// </summary>
            private readonly string programDataDirectory = Loader.dataDirectory;

            public Window()
            {
                // Redirected before MainForm is constructed, so that the form works in the
                // temporary directory.
                Loader.dataDirectory = dataDirectory;
                Directory.CreateDirectory(dataDirectory);
                Form = new MainForm();
                Form.Show();
                // The form loads its configuration while messages run; one root node in the tree
                // means it is ready.
                Until(() => Tree.Nodes.Count == 1);
            }

            public T Field<T>(string name)
            {
                return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            }

            public void Call(string method, params object[] args)
            {
                typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
            }

            public void Run(string action)
            {
                // Runs the same action that the form's menu item or button is bound to.
                Field<Action>(action).DoExecute();
            }

            public TreeList Tree { get { return Field<TreeList>("cfgView"); } }

            public CConfig Cfg { get { return Field<CConfig>("cfg"); } }

            /// <summary> the tree node of the OPC path (expanding the tree), selected and focused </summary>
            public TreeListNode Select(string namePath)
            {
                Tree.Nodes[0].ExpandAll();
                // Single fails the test if the path matches no node or more than one.
                TreeListNode node = all(Tree.Nodes[0]).Single(n => ((CNode)n.Tag).NamePath == namePath);
                Tree.Selection.Clear();
                Tree.Selection.Add(node);
                Tree.FocusedNode = node;
                return node;
            }

            /// <summary>
            /// Pre-order walk of a node and all nodes below it.
            /// </summary>
            private static System.Collections.Generic.IEnumerable<TreeListNode> all(TreeListNode node)
            {
                return new[] { node }.Concat(node.Nodes.SelectMany(all));
            }

            /// <summary> runs the window's messages until cond holds </summary>
            public static void Until(Func<bool> cond)
            {
                // Fails the test after 30 seconds. Between checks it lets the form handle its
                // messages and sleeps 20 ms.
                var end = DateTime.Now.AddSeconds(30);
                while (!cond())
                {
                    Assert.True(DateTime.Now < end, "окно не дождалось");
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }

            /// <summary> answers the next dialog of type T: fill, then OK </summary>
            public static void Answer<T>(System.Action<T> fill) where T : Form
            {
                // A Windows Forms timer ticks on the UI thread even while ShowDialog runs its own
                // message loop, so it can reach the dialog that blocks the caller.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate {
                    T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                    if (dialog == null) return;
                    // Disposed once the dialog is found, so that only one dialog is answered.
                    timer.Dispose();
                    fill(dialog);
                    // Setting DialogResult on a modal form closes it, and ShowDialog returns OK.
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
            }

            public void Dispose()
            {
                // the window's channel ends with the server: that is not to end the test process
                var channel = Field<IClientChannel>("srvClient");
                // Delegates created for the same form method compare equal, so these remove the
                // form's own handlers before Abort can raise Closed or Faulted in them.
                channel.Closed -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Form, "serverChannel_Closed");
                channel.Faulted -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Form, "serverChannel_Faulted");
                channel.Abort();
                Form.Dispose();
                Program.Dispose();
                Loader.dataDirectory = programDataDirectory;
                Directory.Delete(dataDirectory, true);
            }
        }

        /// <summary>
        /// Stops the server through its control contract, then waits until the form notices, which
        /// shows as the run action becoming enabled again.
        /// </summary>
        private static void stop(Window w)
        {
            w.Program.Open<IServerControl>("control").Stop();
            Window.Until(() => w.Field<Action>("actionServerRun").Enabled);
        }

        [Fact]
        public void AddElementAddBranchCloneAndDeleteChangeTheModelAndTheTree()
        {
            using (var w = new Window())
            {
                stop(w);
                CNode sp = w.Select("SP").Tag as CNode;

                // Правка > Добавить элемент: the reference's children of the bus, one of them clicked
                var addMenu = w.Field<ToolStripMenuItem>("toolStripMenuItem4");
                // The drop-down is filled by the form's Opening handler, so it is called directly
                // before an item is clicked.
                w.Call("addElement_Opening", addMenu, EventArgs.Empty);
                addMenu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "X601").PerformClick();
                // The bus already has X601, so the added copy takes the name X601-2.
                var added = sp.Leafs.Cast<CNode>().Single(n => n.Name == "X601-2");
                Assert.Equal("X601-2", w.Select("SP.X601-2").GetDisplayText(0));

                // Добавить ветвь: the channel ТВ checked, of its tags ЧА unchecked
                Window.Answer<AddBranchForm>(f => {
                    var tagView = (TreeList)typeof(AddBranchForm).GetField("tagView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    MethodInfo setState = typeof(AddBranchForm).GetMethod("SetState", BindingFlags.NonPublic | BindingFlags.Instance);
                    TreeListNode channel = tagView.Nodes[0].Nodes.Single(n => n.GetDisplayText(0) == "ТВ");
                    channel.Expanded = true;
                    setState.Invoke(f, new object[] { channel, BoxState.Checked });
                    setState.Invoke(f, new object[] { channel.Nodes.Single(n => n.GetDisplayText(0) == "ЧА"), BoxState.Unchecked });
                });
                w.Run("actionEditAddBranch");
                CNode tv = added.Leafs.Cast<CNode>().Single();
                // Checking the channel takes all its tags, and unchecking ЧА leaves these three.
                Assert.Equal(new[] { "t", "W", "t(ч)" }, tv.Leafs.Cast<CNode>().Select(n => n.Name));
                Assert.Equal(3, w.Select("SP.X601-2.ТВ1").Nodes.Count);

                // Клонировать: a copy of the meter with its branch beside it
                w.Select("SP.X601-2");
                w.Run("actionClone");
                // The clone of X601-2 gets the name X601-2-2 and carries its three-tag branch.
                var clone = sp.Leafs.Cast<CNode>().Single(n => n.Name == "X601-2-2");
                Assert.Equal(3, clone.Leafs.Cast<CNode>().Single().Leafs.Count);
                // Selecting a tag of the clone shows that the tree holds the copied branch too.
                w.Select("SP.X601-2-2.ТВ1.t(ч)");

                // Удалить
                w.Select("SP.X601-2-2");
                w.Run("actionEditDelete");
                Assert.DoesNotContain(clone, sp.Leafs.Cast<CNode>());
                // The clone has to leave both the model and the bus's tree node.
                Assert.DoesNotContain(w.Tree.Nodes[0].Nodes.Single(n => n.Tag == sp).Nodes, n => n.Tag == clone);
                Assert.True(w.Cfg.Modified);
            }
        }

        [Fact]
        public void APropertyEditShowsTheBusSettingsAndTheFileSavedComesBackFromTheRecentList()
        {
            using (var w = new Window())
            {
                stop(w);
                var bus = (CBus)w.Select("SP").Tag;
                var grid = w.Field<PropertyGrid>("propertyGrid");
                Assert.Same(bus, grid.SelectedObject);

                GridItem connectionType = gridItems(grid).Single(i => i.PropertyDescriptor.Name == "ConnectionType");
                // Setting the value through the descriptor does not raise the grid's
                // PropertyValueChanged event, so the handler is then called by hand with TCPClient
                // as the old value.
                connectionType.PropertyDescriptor.SetValue(bus, ConnectionType.SerialPort);
                w.Call("propertyGrid_PropertyValueChanged", grid, new PropertyValueChangedEventArgs(connectionType, ConnectionType.TCPClient));
                string[] shown = gridItems(grid).Select(i => i.PropertyDescriptor.Name).ToArray();
                // After the switch to SerialPort the grid shows the serial port setting and no
                // longer shows the IP address.
                Assert.Contains("ComPort", shown);
                Assert.DoesNotContain("IPAddress", shown);
                Assert.True(w.Cfg.Modified);

                // Сохранить как (after its dialog), Создать, then the file from Недавние
                string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ocf");
                try
                {
                    // saveConfig is called directly, past the file dialog that the menu action
                    // shows; the server then reports the saved file as its current one.
                    w.Call("saveConfig", file);
                    Assert.Equal(file, w.Program.Server.CurrentConfigFile);
                    w.Run("actionFileNew");
                    Assert.Equal(0, w.Cfg.Leafs.Count);
                    // The newest entry of the recent-files list reopens the saved file, and the
                    // SerialPort change comes back with it.
                    w.Field<ToolStripMenuItem>("mruListMenuItem").DropDownItems[0].PerformClick();
                    Assert.Equal(file, w.Cfg.FileName);
                    Assert.Equal(ConnectionType.SerialPort, ((CBus)w.Select("SP").Tag).ConnectionType);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<GridItem> gridItems(PropertyGrid grid)
        {
            // Climbs from the selected item to the root, then takes the items two levels below it,
            // leaving out those with no property descriptor.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            return root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Where(i => i.PropertyDescriptor != null);
        }

        [Fact]
        public void ReadShowsTheValueAndWriteChangesIt()
        {
            using (var w = new Window())
            {
                TreeListNode t = w.Select("SP.X601.ТВ1.t");
                w.Run("actionRead");
                Assert.Equal("GOOD", t.GetValue("quality"));
                Assert.True(double.Parse((string)t.GetValue("value")) > 0);

                TreeListNode tmin = w.Select("SP.X601.ОБЩ.031(ДТ).Тмин");
                // The dialog is answered with 7.5, and after the write the node shows the value
                // that was written.
                Window.Answer<WriteValueForm>(f => f.Value = "7.5");
                w.Run("actionWrite");
                Assert.Equal("7.5", tmin.GetValue("value"));
            }
        }
    }
}
