/*
 * Runs the configurator's main window, which talks to the server over a duplex WCF channel and
 * receives server-state and log callbacks through IUiCallbacks. The form mirrors the configuration
 * in a DevExpress tree with a property grid beside it. Editing commands change the Config.CNode
 * model first and then redraw the affected tree nodes through ShowInTree, which keeps
 * TreeListNode.Tag and CNode.Tag pointing at each other. While the server runs, the tree shows
 * value, quality and timestamp columns. Reads and writes are packed into IOTask objects and run on
 * a BackgroundWorker behind a modal wait form. updateControls derives every action's enabled state
 * from currentServerState, the selection and cfg.Modified, so it is called after every change.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Configuration;
using System.ServiceModel;

using Crad.Windows.Forms.Actions;
using JWC;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using System.Data;
using System.Windows.Forms.VisualStyles;
using Galsanor.Core;

using Galsanor.WinUtils;
using System.ComponentModel;
using Galsanor.Comms;
using Galsanor.Comms.Win;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// UseSynchronizationContext = false makes WCF deliver callbacks on its own threads rather than
    /// the UI thread. That is why cbServerStateChange, cbLogEvent and UpdateClientCount check
    /// InvokeRequired and post themselves back with BeginInvoke.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class MainForm : Form, IUiCallbacks {

        #region «ƒ≈—№ ƒŒŒÀÀ¿–¿∆»

        /// <summary>
        /// cbLogEvent uses this signature to re-post itself onto the UI thread.
        /// </summary>
        private delegate void AddLogEventDelegate( ServerEvent Event );    
        #endregion

        #region ѕ–≈ƒ€ƒ”™»≈ œ≈–≈◊»—À≈Õ»ﬂ ¿◊≈“¿

        /// <summary>
        /// The configuration being edited. After Init it is never null: a failed load falls back to
        /// an empty CConfig. New, Open and MRU replace it as a whole, so code must not keep a
        /// reference to an older instance.
        /// </summary>
        private Config.CConfig cfg;

        /// <summary>
        /// The recent-files submenu under mruListMenuItem. Init binds it to a mapped configuration
        /// file; every successful open or save calls AddFile and then SaveToAppSettings to persist
        /// the list.
        /// </summary>
        private MruStripMenu mruStripMenu;        

        #endregion

        #region Only sole instance of this class must exists!

        /// <summary>
        /// Proxy for the server's control contract, created and opened in Init. The same object is
        /// cast to IClientChannel to read its State and to hook the Closed and Faulted events.
        /// </summary>
        internal IServerControl srvClient = null;
        #endregion /Only sole instance of this class must exists!

        #region Log

        /// <summary>
        /// Row cap for logTable. Once it is reached, cbLogEvent drops the oldest real event for
        /// each new one.
        /// </summary>
        private const int MAX_LOG_ROWS = 500;        
        /// <summary>
        /// Backing store for logGridView. Its column names come from the grid columns'
        /// DataPropertyName values, so data binding and the lookup of the "message" column in
        /// cbLogEvent both depend on those names staying in step.
        /// </summary>
        private DataTable logTable;
        /// <summary>
        /// Text of the marker row that cbLogEvent puts at the top of the log once it is trimmed.
        /// Comparing row 0's message with this string is how the marker is detected, so it is
        /// inserted only once.
        /// </summary>
        private string logStrippedWarning = string.Format("показаны последние {0} событий", MAX_LOG_ROWS );
        #endregion

        #region “ип сервера
        /// <summary>
        /// Last server state reported, by a callback or by Init. updateControls reads it to decide
        /// what may be edited and which columns and actions are shown. cbServerStateChange also
        /// writes it from the WCF thread before marshalling.
        /// </summary>
        private Core.OpcServerState currentServerState;
        #endregion

        /// <summary>
        /// Created on the first HDA read and reused by later HDA reads, rather than built anew each
        /// time.
        /// </summary>
        private TimeEntryForm timeEntryForm;
        /// <summary>
        /// Modal dialog for the I/O request in progress. workerCompleted closes it by setting its
        /// DialogResult, and doUiIo disposes it.
        /// </summary>
        private WaitForm waitForm;
        /// <summary>
        /// Handoff of the BackgroundWorker result. workerCompleted writes it on the UI thread and
        /// doUiIo reads it after ShowDialog returns.
        /// </summary>
        private object uiResult;
        /// <summary>
        /// Node whose value cell has the mouse over one of its painted read/write buttons, or null.
        /// It is set by cfgView_MouseMove, drawn by cfgView_CustomDrawNodeCell and acted on by
        /// cfgView_MouseUp.
        /// </summary>
        private TreeListNode hoveredButtonsNode;
        /// <summary>
        /// True between a left press on a hovered button and the next mouse move. It selects the
        /// darker pressed fill when the cell is painted.
        /// </summary>
        private bool hoveredButtonMouseDown;
        /// <summary>
        /// Chooses between the write button and the read button for the hovered node, both for the
        /// highlight position and for which action runs on mouse up.
        /// </summary>
        private bool hoveredWrite;

        #region “очка входа

        /// <summary>
        /// The log table must exist before Init runs, because Init replays the server's backlog of
        /// events through cbLogEvent.
        /// </summary>
        public MainForm() {
            InitializeComponent();

            // The window takes the icon of its own executable, and the tray icon shares it.
            this.Icon = Icon.ExtractAssociatedIcon( Application.ExecutablePath );
            notifyIcon.Icon = this.Icon;

            this.Width = 800;
            this.Height = 600;

            // The panel opens again when the server reports Running (cbServerStateChange) or when
            // the first log row arrives (dataGridView_RowsAdded).
            this.splitContainer_Main_Msg.Collapsed = true;      // log panel is hidden on startup

            // Places the server toolbar on the same row as the tree toolbar, 10 pixels to its
            // right. For example, a tree toolbar at X = 3 that is 197 px wide puts the server
            // toolbar at X = 210.
            this.toolStripServer.Location = new Point( this.toolStripTree.Location.X + this.toolStripTree.Size.Width + 10, this.toolStripTree.Location.Y );
            // Mono sizes the top tool strip panel to the menu row alone and lays the status labels out
            // in wider fonts: the toolbars' row and the labels' texts are kept whole.
            this.toolStripContainer1.TopToolStripPanel.MinimumSize = new Size( 0, this.toolStripTree.Bottom );
            this.statusLabelOpc.AutoSize = this.statusLabelDA.AutoSize = this.statusLabelHDA.AutoSize = true;

            // The columns, in order, are timestamp, class, facility, entity, message and extinfo.
            // The ItemArrays built in cbLogEvent and ConfigMessageProcessor rely on this order.
            logTable = new DataTable();
            logTable.Columns.Add(this.timeColumn.DataPropertyName, typeof(System.DateTime));
            logTable.Columns.Add(this.msgClassColumn.DataPropertyName, typeof(string));
            logTable.Columns.Add(this.facilityColumn.DataPropertyName, typeof(string));
            logTable.Columns.Add(this.entityColumn.DataPropertyName, typeof(string));
            logTable.Columns.Add(this.messageColumn.DataPropertyName, typeof(string));
            logTable.Columns.Add(this.extInfoColumn.DataPropertyName, typeof(string));
            logGridView.DataSource = logTable;

            // Connects to the server and loads the configuration. It runs inside the constructor,
            // so a failure to connect surfaces before the form is shown.
            Init();            
        }
        #endregion ->  онструктор




        
        #region Remote callbacks IUiCallbacks

        /// <summary>
        /// Records the new state, switches to the UI thread if needed, then updates the status bar,
        /// the log panel, the action states and the client counters. Running and Disconnected get
        /// Russian wording; any other state shows its enum name. For example, a Loaded state shows
        /// as "OPC сервер: Loaded".
        /// </summary>
        public void cbServerStateChange(Core.OpcServerState srvState, int daClientCount, int hdaClientCount) {
            // The state is stored even on the WCF thread, so the field holds the new value before
            // the posted UI call runs. That call stores it again.
            this.currentServerState = srvState;
             
            // BeginInvoke queues the work and returns at once, so the WCF callback thread does not
            // wait for the UI thread.
            if (this.InvokeRequired) {
                this.BeginInvoke(new serverStateChangedDelegate(cbServerStateChange), new object[] { srvState, daClientCount, hdaClientCount });
                return;
            }            

            string stateStr;
            switch (srvState) {
                case Core.OpcServerState.Running:
                    stateStr = "выполняется";
                    break;
                case Core.OpcServerState.Disconnected:
                    stateStr = "остановлен";
                    break;
                default:
                    stateStr = srvState.ToString();  
                    break;
            }
            this.statusLabelOpc.Text = "OPC сервер: " + stateStr;
                        
            // The log panel is opened here but never collapsed here; stopping the server leaves it
            // as it is.
            if (srvState == Core.OpcServerState.Running) {
                this.splitContainer_Main_Msg.Collapsed = false;
            }

            updateControls();           
            UpdateClientCount(daClientCount, hdaClientCount);            
        }

        /// <summary>
        /// Appends one server event and keeps the table at the marker row plus the newest
        /// MAX_LOG_ROWS events. Tracing it with 500 rows and no marker: the marker goes in at index
        /// 0 (501 rows), row 1, the oldest event, is removed (500), and the new event is added
        /// (501). On later calls the marker is already in place, so each call removes row 1 and
        /// adds one row, holding 501.
        /// </summary>
        public void cbLogEvent(Core.ServerEvent Event) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new AddLogEventDelegate(cbLogEvent), new object[] { Event });
                return;
            }

            logTable.BeginLoadData();

            bool maxRows = logTable.Rows.Count >= MAX_LOG_ROWS;
            // The marker is recognised only by its message text in row 0, so clearing the log
            // through actionClearLog lets a new marker appear on the next trim.
            if (maxRows && logTable.Rows.Count > 0 && logTable.Rows[0]["message"].ToString() != logStrippedWarning) {
                var strippedRow = logTable.NewRow();
                strippedRow.ItemArray = new object[] {
                        DateTime.Now,
                      Comms.CommsLogLevel.WARN,                      
                      Core.Facilities.Configuration,
                      "Log",
                      logStrippedWarning,
                      "полная версия журнала доступна в файле протокола"
                    };
                logTable.Rows.InsertAt( strippedRow, 0 );
            }
            // Index 1 is the oldest real event, because index 0 holds the marker.
            if (maxRows && logTable.Rows.Count > 1) {
                logTable.Rows.RemoveAt(1);
            }

            // The value order must match the columns built in the constructor.
            logTable.Rows.Add(new object[] {
                        Event.TimeStamp,
                        Event.Class,
                        Event.Facility,
                        Event.Entity,                        
                        Event.Message,
                        Event.ExtendedInfo
                        });
            logTable.EndLoadData();
        }

        #endregion


        // configuration log entries are added to the log table

        private void ConfigMessageProcessor(string Entity, string Message, string extendedInfo) {
            logTable.Rows.Add(new object[] {
                      DateTime.Now,
                      CommsLogLevel.INFO,                      
                      Core.Facilities.Configuration,
                      Entity,                      
                      Message,
                      extendedInfo
                    });
        }
       






        #region ‘ункции
     
        /// <summary>
        /// cbServerStateChange uses this signature to re-post itself onto the UI thread.
        /// </summary>
        private delegate void serverStateChangedDelegate(Core.OpcServerState srvState, int daClientCount, int hdaClientCount);
        
        /// <summary>
        /// Call order matters here. It opens the duplex channel with this form as the callback
        /// instance, starts the keepalive and hooks channel failure, registers and replays the
        /// server's log backlog, loads the server's current configuration file, binds the MRU list,
        /// and finally pulls the initial state. The state is pulled last so that updateControls
        /// sees a loaded cfg.
        /// </summary>
        private void Init() {
            // Passing this form to the InstanceContext is what makes the server's callbacks arrive
            // at the IUiCallbacks methods of this class.
            InstanceContext CallbackInstance = new InstanceContext(this);
            string endpointAddr = Loader.GetServerUri( null, "control" );
            var dualFactory = new DuplexChannelFactory<Core.IServerControl>(CallbackInstance, Loader.netTcpBinding);
            // Applied to the endpoint before CreateChannel, so the channel created next uses it.
            Loader.SetMaxItemsInObjectGraph( dualFactory.Endpoint );
            this.srvClient = dualFactory.CreateChannel(new EndpointAddress(endpointAddr));
            ((IClientChannel)this.srvClient).Open();

            // Every 10 seconds, timerWCFKeepalive_Tick pings the server while the channel is
            // Opened.
            timerWCFKeepalive.Enabled = true;
            ((IClientChannel)this.srvClient).Closed += serverChannel_Closed;
            ((IClientChannel)this.srvClient).Faulted += serverChannel_Faulted;

            // Registration returns events the server already holds. They go through cbLogEvent, so
            // the row cap and marker apply to them too. This runs on the UI thread, so no
            // marshalling happens.
            Core.ServerEvent[] logItems = this.srvClient.UI_RegisterClient();
            logTable.BeginLoadData();
            foreach (Core.ServerEvent Event in logItems)            
                this.cbLogEvent(Event);            
            logTable.EndLoadData();

            // load server configuration
            try {
                // An empty path means the server has no current file, and an empty configuration
                // is created below. A load failure shows the exception message, plus the inner
                // message when present, and also falls back to an empty configuration.
                string cfgFile = this.srvClient.CurrentConfigFile;
                if (!string.IsNullOrEmpty(cfgFile)) {
                    cfg = new Config.CConfig( cfgFile, ConfigMessageProcessor );                        
                }
            } catch (Exception ex) {
                string msg = "ошибка загрузки файла конфигурации\r\n" + ex.Message;
                if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                    msg += "\r\n" + ex.InnerException.Message; 
                MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cfg = null;
            }
            if (cfg == null) {
                cfg = new Config.CConfig( ConfigMessageProcessor );
            }

            // точка сохранени€ списка недавних файлов конфигурации
            ExeConfigurationFileMap cfgFileMap = new ExeConfigurationFileMap();
            // The recent-files list is kept in the file named by Loader.configFilename under
            // Loader.dataDirectory. The local and roaming user file names point at the same file,
            // and it is opened at ConfigurationUserLevel.None.
            cfgFileMap.ExeConfigFilename = Path.Combine( Loader.dataDirectory, Loader.configFilename );
            cfgFileMap.LocalUserConfigFilename =
                cfgFileMap.RoamingUserConfigFilename = cfgFileMap.ExeConfigFilename;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration( cfgFileMap, ConfigurationUserLevel.None );
            mruStripMenu = new MruStripMenu(this.mruListMenuItem, new MruStripMenu.ClickedHandler(this.OnMruItemClick), config);

            // initial server state
            this.currentServerState = srvClient.SrvState;
            // The counts are read once here. Later changes arrive through cbServerStateChange.
            int daClientCount = srvClient.DaClientCount;
            int hdaClientCount = srvClient.HdaClientCount;
            // Calling the callback directly sets the status labels, the log panel, the client
            // counts and the action states, exactly as a server notification would.
            cbServerStateChange(this.currentServerState, daClientCount, hdaClientCount);
        }
       
        
        /// <summary>
        /// On autostart the window starts minimized, stays out of the taskbar and shows the tray
        /// balloon for 1000 ms. The exit action and the restore timer depend on how the process was
        /// started, as reported by DasMain.
        /// </summary>
        private void MainForm_Load( object sender, EventArgs e ) {
            if (DasMain.autostart) {
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip( 1000 );
            }

            actionFileExitUI.Enabled = actionFileExitUI.Visible = DasMain.serverHost == null;     // выход из GUI только при запуске GUI без сервера
            // The restore timer polls every 300 ms, and only when a uiLoaded event exists; see
            // timerRestoreWatch_Tick.
            timerRestoreForm.Enabled = DasMain.uiLoaded != null;
		}

        /// <summary>
        /// The tree is filled only after the window is first shown, inside a wait cursor.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e) {
            ShowConfig();
            updateControls();
            updateTitle();
        }

        /// <summary>
        /// A closed channel and a faulted channel are both routed to the same
        /// RemoteCallGuard.NeedExit call.
        /// </summary>
        void serverChannel_Closed(object sender, EventArgs e) {
            RemoteCallGuard.NeedExit();
        }

        void serverChannel_Faulted(object sender, EventArgs e) {
            RemoteCallGuard.NeedExit();
        }

        /// <summary>
        /// Shared by the tray icon's double-click, the tray menu's open item and
        /// timerRestoreWatch_Tick. Show comes before the state change, because MainForm_Resize
        /// hides the form whenever it is minimized.
        /// </summary>
        void showUi(object sender, EventArgs e) {
            this.Show();
            WindowState = FormWindowState.Normal;
            this.Activate();
        }



        /// <summary>
        /// Minimizing hides the form, so only the tray icon remains; showUi brings it back.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e) {
            if (this.WindowState == FormWindowState.Minimized) {
                this.Hide();
            }
        }

        /// <summary>
        /// Rebuilds the tree from cfg. The root node carries cfg, its direct children are created
        /// at once, and deeper levels wait behind placeholder nodes that cfgView_BeforeExpand
        /// replaces. Selecting the root and calling the selection handler directly points the
        /// property grid and the actions at the new tree.
        /// </summary>
        private void ShowConfig() {
            using (new WaitCursor()) {  //wait for the big read to complete

                cfgView.BeginUpdate();
                cfgView.BeginUnboundLoad();

                cfgView.ClearNodes();
                TreeListNode root = cfgView.AppendNode((object)null, null, cfg);
                // The root is only drawn here. CreateBranchSubnodes then replaces its children
                // with real nodes, and each of those gets a placeholder if its item has leafs.
                ShowInTree(cfg, root, false, false, this.treeImageList);
                CreateBranchSubnodes(cfg, cfgView, root, false, false, treeImageList);
                
                cfgView.Selection.Clear();
                cfgView.Selection.Add(root);
                cfgView_SelectionChanged( null, null );
                // The root is expanded after its real children exist, so BeforeExpand sees no
                // placeholder to replace.
                root.Expanded = true;

                cfgView.EndUnboundLoad();
                cfgView.EndUpdate();
            }
        }

        private void updateTitle() {
            string fileName = !string.IsNullOrEmpty(cfg.FileName) ? cfg.FileName : "новая конфигурация";
            Text = this.ProductName + " - [" + fileName + "]";
            if (cfg.Modified) Text += " *";
        }

        /// <summary>
        /// Callbacks and Init may reach this method from any thread, so it re-posts itself to the
        /// UI thread before touching the labels.
        /// </summary>
        private void UpdateClientCount(int daCount, int hdaCount) {
            if (this.InvokeRequired) {
                this.BeginInvoke(new updateClientCountDelegate(this.UpdateClientCount), new object[] { daCount, hdaCount } );
                return;
            }
            statusLabelDA.Text = "DA клиентов: " + daCount.ToString();
            statusLabelHDA.Text = "HDA клиентов: " + hdaCount.ToString();
        }

        private delegate void updateClientCountDelegate( int nDA, int nHDA );



        /// <summary>
        /// copy subtree
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="level"></param>
        private void CopyBranch( Config.CNode src, BoxState parentState, Config.CNode dst, int level, List<Config.CNode> newItems ) {
            BoxState itemState = src.Tag == null ? parentState : (BoxState)(src.Tag as TreeListNode).StateImageIndex;
            if (itemState != BoxState.Unchecked) {
                if (level > 0) {
                    Config.CNode itemCopy = src.CreateCopy(dst);
                    // CreateCopy returning null abandons this node and everything beneath it.
                    if (itemCopy == null) return;
                    itemCopy.ConstrainNameUniqueness();
                    dst.Leafs.Add(itemCopy);
                    // Deeper copies are reached through their parent's Leafs, so only the first
                    // level is reported back.
                    if (level == 1) newItems.Add( itemCopy );
                    // Later levels attach under the new copy instead of the original dst.
                    dst = itemCopy;
                }
                if (src.Leafs != null) {
                    foreach (Config.CNode nd in src.Leafs) {
                        CopyBranch(nd, itemState, dst, level + 1, newItems);
                    }
                }
            }
        }

        /// <summary>
        /// generates popup menu with addable items for selected tag.
        /// </summary>
        /// <param name="sender">neccessary type check: must be ToolStripDropDownItem</param>
        /// <param name="e"></param>
        private void addElement_Opening( object sender, EventArgs e ) {

            if (cfgView.Selection.Count != 1) return;

            Config.CNode tn = Config.ReferenceConfig.Items[ (cfgView.Selection[0].Tag as Config.CNode).KeyPath ];
            // A reference node without Leafs leaves the previous items in the drop-down.
            if (tn.Leafs == null) return;

            var menuItems = new List<ToolStripItem>();
            foreach (Config.CNode ci in tn.Leafs) {
                ToolStripItem item = new ToolStripMenuItem( ci.Key );
                item.Tag = ci;
                item.Click += new EventHandler(addTagClick);
                item.ToolTipText = ci.Description;
                item.Image = treeImageList.Images[ci.BitmapName];
                menuItems.Add(item);
            }

            if (sender.GetType() == typeof(ToolStripDropDownButton)) {
                (sender as ToolStripDropDownButton).DropDownItems.Clear();
                (sender as ToolStripDropDownButton).DropDownItems.AddRange(menuItems.ToArray());
            } else if (sender.GetType() == typeof(ToolStripMenuItem)) {
                (sender as ToolStripMenuItem).DropDownItems.Clear();
                (sender as ToolStripMenuItem).DropDownItems.AddRange( menuItems.ToArray() );
            }
        }

        /// <summary>
        /// called by popup menu item click
        /// </summary>
        /// <param name="sender">ToolStripMenuItem, Tag holds reference item</param>
        /// <param name="e"></param>
        private void addTagClick(object sender, EventArgs e) {
            if (cfgView.Selection.Count != 1) return;
            ToolStripItem senderMenuItem = sender as ToolStripItem;
            Config.CNode refItem = senderMenuItem.Tag as Config.CNode;

            Config.CNode parent = cfgView.Selection[0].Tag as Config.CNode;
            Config.CNode add = refItem.CreateCopy(parent);
            if (add != null) {
                // Expanding before the model changes lets BeforeExpand swap any placeholder for
                // the existing children first. Expanding after the append would find two children,
                // skip the rebuild and leave the placeholder among the real nodes.
                if (!cfgView.Selection[0].Expanded) cfgView.Selection[0].Expanded = true;
                // Called before the copy joins parent.Leafs, in the same order as CopyBranch and
                // actionClone_Execute.
                add.ConstrainNameUniqueness();
                parent.Leafs.Add(add);
                TreeListNode n = cfgView.AppendNode((object)null, cfgView.Selection[0]);
                ShowInTree(add, n, false, false, treeImageList);
                updateControls();
                updateTitle();
            }
        }
   
        /// <summary>
        /// Delete takes the same path as the toolbar button and only runs while the action is
        /// enabled. The button is passed as sender, and the handler ignores it.
        /// </summary>
        private void cfgView_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Delete && actionEditDelete.Enabled) {
                actionEditDelete_Execute(this.deleteButton, new EventArgs());                
            }
        }

        /// <summary>
        /// asks save config if it was modified, returns true if saved or doesn't modified 
        /// </summary>
        /// <returns></returns>
        private bool AskSaveConfig() {
            if (cfg.Modified) {
                DialogResult needSaveDlgRes = MessageBox.Show("Конфигурация сервера не сохранена\r\nCохранить изменения?", Application.ProductName,
                                                              MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (needSaveDlgRes == DialogResult.Yes) {
                    actionFileSave_Execute(null, null);
                    return !cfg.Modified;                    
                } else if (needSaveDlgRes == DialogResult.No) {
                    return true;
                } else if (needSaveDlgRes == DialogResult.Cancel) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// show tag in tree
        /// </summary>
        /// <param name="ci">item to display</param>
        /// <param name="node">treeview node to fill</param>
        /// <param name="AddFakeLeaf">if true, fake leaf will added for delayed node expanding</param>
        /// <param name="RefView">if true Key will be show, else Name</param>
        public static void ShowInTree(Config.CNode ci, TreeListNode node, bool AddFakeLeaf, bool RefView, ImageList ImageList) {
            node.SetValue(0, (RefView && ci is Config.CChannel) ? ci.Key : ci.Name);
            string bitmapKey;
            if (ci.NodeType == Config.NodeType.BUS && !RefView)
                bitmapKey = ((Config.CBus)ci).ConnectionType.ToString();
            else
                bitmapKey = ci.BitmapName;
            if (ImageList.Images.ContainsKey(bitmapKey) == false) {
                bitmapKey = "blank";
            }
            node.ImageIndex = node.SelectImageIndex = ImageList.Images.IndexOfKey(bitmapKey);

            node.Tag = ci;
            ci.Tag = node;
            
            if (RefView == true && node.StateImageIndex == -1) node.StateImageIndex = (int)BoxState.Unchecked;
                        
            if (node.Expanded == false) {
                node.Nodes.Clear();
                int count = 0;
                if (ci.Leafs != null)
                    count = ci.Leafs.Count;
                if (count > 0 || ((AddFakeLeaf == true) && ci.NodeType != Config.NodeType.ITEM)) {
                    TreeListNode fake = node.TreeList.AppendNode((object)null, node);
                    // The placeholder inherits the check state, so it carries the parent's state
                    // in the branch-picker tree.
                    fake.StateImageIndex = node.StateImageIndex;
                }
            }
        }

        /// <summary>
        /// Replaces Node's children with one node per leaf of RootItem. Leafs must not be null,
        /// because Count is read directly. Each child copies Node's StateImageIndex after
        /// ShowInTree runs, so in the picker a parent's check state overrides the Unchecked default
        /// set for a new node.
        /// </summary>
        public static void CreateBranchSubnodes(Config.CNode RootItem, TreeList View, TreeListNode Node, bool AddFakeLeaf, bool RefView, ImageList ImageList) {
            View.BeginUpdate();
            Node.Nodes.Clear();
            if (RootItem.Leafs.Count > 0)
                foreach (Config.CNode nd in RootItem.Leafs) {
                    TreeListNode lstNd = Node.TreeList.AppendNode((object)null, Node);
                    ShowInTree(nd, lstNd, AddFakeLeaf, RefView, ImageList);
                    lstNd.StateImageIndex = Node.StateImageIndex;
                }
            View.EndUpdate();
        }

        /// <summary>
        /// Only a user-initiated close asks about unsaved changes; any other close reason skips the
        /// prompt.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing && !AskSaveConfig()) {
                e.Cancel = true;
                return;
            }
        }        

        #endregion    ->    ‘ункции

        #region ¬ыполнение действий

        /// <summary>
        /// Deletes the single selected node from the model first and only then from the tree, so a
        /// failed Remove leaves both unchanged and reports the error. The root has no Parent and
        /// cannot be deleted. The Enabled check is repeated because cfgView_KeyDown also calls this
        /// method.
        /// </summary>
        private void actionEditDelete_Execute(object sender, EventArgs e) {
            if( !actionEditDelete.Enabled) return;
            try {
                if (cfgView.Selection.Count != 1) return;
                Config.CNode item = (Config.CNode)cfgView.Selection[0].Tag;
                if (item.Parent == null) {
                    return;
                }
                if (item.Parent.Leafs.Remove(item) == false)
                    throw new Exception("ошибка при удалении");
                cfgView.DeleteSelectedNodes();
                updateControls();
                updateTitle();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void actionFileNew_Execute(object sender, EventArgs e) {
            if (!AskSaveConfig()) return;
            // The old configuration is cleared before the field is replaced with a configuration
            // that has no file.
            cfg.Clear();
            cfg = new Config.CConfig(ConfigMessageProcessor); //чистый файл без ссылок
            ShowConfig();
            updateControls();
            updateTitle();
        }

        /// <summary>
        /// Loads a file picked from the recent list. If loading throws, the file is dropped from
        /// the list and the list is saved. On success the file is moved to the front through
        /// AddFile.
        /// </summary>
        private void OnMruItemClick(int ordinal, string filename) {
            if (!AskSaveConfig()) return;

            try {
                using (new WaitCursor()) {
                    cfg = new Config.CConfig(filename, ConfigMessageProcessor);
                }
            } catch (Exception ex) {
                MessageBox.Show( ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                mruStripMenu.RemoveFile(filename);
                mruStripMenu.SaveToAppSettings();
                return;
            }
            
            ShowConfig();
            this.mruStripMenu.AddFile(cfg.FileName);
            this.mruStripMenu.SaveToAppSettings();
            updateControls();
            updateTitle();
        }

        /// <summary>
        /// The Open dialog starts in the current file's folder, or in the user's Documents folder
        /// when there is no file. The chosen file is added to the recent list and the tree is
        /// rebuilt.
        /// </summary>
        private void actionFileOpen_Execute(object sender, EventArgs e) {
            if (!AskSaveConfig()) return;
            if (!string.IsNullOrEmpty(cfg.FileName.Trim())) {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(cfg.FileName);
            } else {
                openFileDialog.InitialDirectory =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            if (openFileDialog.ShowDialog() == DialogResult.OK) {
                using (new WaitCursor()) {
                    cfg = new Config.CConfig(openFileDialog.FileName, ConfigMessageProcessor);
                }
                ShowConfig();
                this.mruStripMenu.AddFile(openFileDialog.FileName);
                this.mruStripMenu.SaveToAppSettings();
                updateControls();
                updateTitle();
            }
        }

        /// <summary>
        /// A configuration with an empty or whitespace-only file name is routed to Save As.
        /// </summary>
        private void actionFileSave_Execute(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(cfg.FileName.Trim())) {
                actionFileSaveAs_Execute( sender, e );
                return;
            }
            using (new WaitCursor()) {
                this.saveConfig(cfg.FileName);
            }
        }

        /// <summary>
        /// The suggested file name is the configuration's Name, not its current path.
        /// </summary>
        private void actionFileSaveAs_Execute(object sender, EventArgs e) {
            if (!string.IsNullOrEmpty(cfg.FileName.Trim())) {
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(cfg.FileName);
            } else {
                saveFileDialog.InitialDirectory =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            saveFileDialog.FileName = cfg.Name;
            if (saveFileDialog.ShowDialog() == DialogResult.OK) {
                saveConfig( saveFileDialog.FileName );
            }
        }

        /// <summary>
        /// After writing the file, the recent list and the server's CurrentConfigFile both take
        /// cfg.FileName as it stands after Save, not the argument passed in.
        /// </summary>
        private void saveConfig( string filename ) {
            using (new WaitCursor()) {
                cfg.Save(filename);
            }
            this.mruStripMenu.AddFile(cfg.FileName);
            this.mruStripMenu.SaveToAppSettings();

            this.srvClient.CurrentConfigFile = cfg.FileName;  // make file to be loaded if server restart happens
            
            updateControls();
            updateTitle();
        }

        private void actionFileExit_Execute(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Copies a branch chosen in AddBranchForm under the single selected node. CopyBranch
        /// starts at the picker's root with level 0, so the root's checked children become new
        /// children of the selected node. The returns inside the inner try still run its finally,
        /// which ends the tree update and restores the cursor. The outer finally disposes the form.
        /// </summary>
        private void actionEditAddBranch_Execute(object sender, EventArgs e) {
            if (cfgView.Selection.Count != 1) return;

            Config.CNode parent = cfgView.Selection[0].Tag as Config.CNode;
            var formAddTreeFolder = new AddBranchForm( this, parent.KeyPath );            
            try {                
                if (formAddTreeFolder.ShowDialog() == DialogResult.OK) {
                    this.Cursor = Cursors.WaitCursor;
                    cfgView.BeginUpdate();
                    // The node is expanded before copying, for the same placeholder reason as in
                    // addTagClick.
                    if (!cfgView.Selection[0].Expanded) cfgView.Selection[0].Expanded = true;
                    Config.CNode selectedNode = cfgView.Selection[0].Tag as Config.CNode;
                    try {
                        // if branch disabled, nothing copied!
                        if ((BoxState)formAddTreeFolder.tagView.Nodes[0].StateImageIndex == BoxState.Unchecked)
                            return;

                        TreeListNode branchRoot = formAddTreeFolder.tagView.Nodes[0];
                        Config.CNode branchConfig = branchRoot.Tag as Config.CNode;
                        var newItems = new List<Config.CNode>();
                        CopyBranch(branchConfig, (BoxState)branchRoot.StateImageIndex, selectedNode, 0, newItems );
                        foreach (Config.CNode item in newItems) {
                            TreeListNode n = cfgView.AppendNode((object)null, cfgView.Selection[0]);
                            // A placeholder is added only when the copied item already has leafs.
                            ShowInTree(item, n, item.Leafs == null ? false : item.Leafs.Count > 0, false, treeImageList);
                        }                        
                        updateTitle();
                        updateControls();
                        return;
                    } catch (Exception ex) {
                        MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    } finally {
                        cfgView.EndUpdate();
                        this.Cursor = Cursors.Default;
                    }
                }
            } finally {
                formAddTreeFolder.Dispose();
            }
        }

        /// <summary>
        /// Blanks the value, quality and timestamp cells (columns 1–3) of a node and all its
        /// current children.
        /// </summary>
        private void clearNodeVals(TreeListNode tln) {
            tln[1] = tln[2] = tln[3] = null;
            foreach (TreeListNode n in tln.Nodes) {
                clearNodeVals(n);
            }
        }

        /// <summary>
        /// Shows ToString rather than Message, so the exception type and stack trace appear as
        /// well.
        /// </summary>
        private void ShowException(Exception e) {
            MessageBox.Show(e.ToString(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        /// <summary>
        /// Start is refused while the user cancels the save prompt. Values from the previous run
        /// are cleared from every node, and then Start is called. The new state arrives later
        /// through cbServerStateChange, not from this call.
        /// </summary>
        private void actionServerRun_Execute(object sender, EventArgs e) {            
            if (!AskSaveConfig()) return;            
            using (new WaitCursor()) {  // cursor will change to Default on return
                cfgView.BeginUpdate();
                foreach (TreeListNode tln in cfgView.Nodes) {
                    clearNodeVals(tln);
                }
                cfgView.EndUpdate();

                using (new RemoteCallGuard())
                    try {
                        this.srvClient.Start();                        
                    } catch (Exception ex) {
                        ShowException( ex );
                    }
            }
        }

        /// <summary>
        /// Does nothing unless the channel is Opened. When DA or HDA clients are connected, the
        /// user must confirm. DasMain.autostart is cleared before Stop is called.
        /// </summary>
        private void actionServerStop_Execute(object sender, EventArgs e) {
            if (((IClientChannel)this.srvClient).State == CommunicationState.Opened) {
                if (srvClient.DaClientCount > 0 || srvClient.HdaClientCount > 0) {
                    if (MessageBox.Show("Останов сервера прекратит обслуживание подключенных OPC клиентов.\r\nОстановить сервер?", 
                        this.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning ) != DialogResult.OK)
                        return;
                }
                using (new WaitCursor()) {  // cursor will change to Default on return
                    DasMain.autostart = false;                    
                    using( new RemoteCallGuard() )
                        try {                            
                            this.srvClient.Stop();                            
                        } catch (Exception ex) {
                            ShowException( ex );
                        }
                }

            }
        }

        private void helpAboutAction_Execute(object sender, EventArgs e) {
            AboutBox dlg = new AboutBox();
            dlg.ShowDialog();
        }

        /// <summary>
        /// Editing is allowed only in the Disconnected or Loaded state. Add and add-branch also
        /// need a selected node that is not an ITEM, and Save needs unsaved changes. While running,
        /// the tree shows the value columns and grid lines, allows multi-selection and hides the
        /// property panel. Read is enabled when the selection holds an item or any non-item node.
        /// Write needs exactly one writable non-archive item. Clone needs a stopped server and a
        /// single node that is not Unique.
        /// </summary>
        private void updateControls() {
            actionServerRun.Enabled = (currentServerState == Core.OpcServerState.Disconnected);
            actionServerStop.Enabled = (currentServerState == Core.OpcServerState.Running);

            bool allowChange = currentServerState == Core.OpcServerState.Disconnected || currentServerState == Core.OpcServerState.Loaded;
            
            Config.CNode tn = null;
            if (cfgView.Selection.Count > 0)
                tn = cfgView.Selection[0].Tag as Config.CNode;
            
            actionEditAdd.Enabled = allowChange && tn != null &&
                !(tn.NodeType == Config.NodeType.ITEM);
            actionEditAddBranch.Enabled = allowChange && tn != null &&
                !(tn.NodeType == Config.NodeType.ITEM);
            actionEditDelete.Enabled = allowChange;
            actionFileNew.Enabled = allowChange;
            actionFileOpen.Enabled = allowChange;
            actionFileSave.Enabled = allowChange && cfg.Modified;
            actionFileSaveAs.Enabled = allowChange;
            propertyGrid.Enabled = allowChange;
            this.mruListMenuItem.Enabled = actionFileOpen.Enabled;

            // server running config
            bool serverRunning = currentServerState == Core.OpcServerState.Running;
            cfgView.OptionsView.ShowColumns = serverRunning;
            cfgView.OptionsSelection.MultiSelect = cfgView.OptionsView.ShowColumns;
            treeListColumnValue.Visible = serverRunning      ;
            treeListColumnQuality.Visible = serverRunning ;
            treeListColumnTimestamp.Visible = serverRunning;
            if (serverRunning) {
                treeListColumnValue.VisibleIndex = 1;
                treeListColumnQuality.VisibleIndex = 2;
                treeListColumnTimestamp.VisibleIndex = 3;
            }            
            splitContainer_Tree_Properties.SetPanelCollapsed( serverRunning );

            // server's state m/y read values
            bool daReadEnabled = false, hdaReadEnabled = false, branchSelected = false;
            if( serverRunning && cfgView.Selection.Count > 0 ) {
                // A non-item node is enough to enable Read, because actionRead_Execute reads all
                // its descendants, so the loop stops at the first one.
                foreach (TreeListNode nd in cfgView.Selection) {
                    if( nd.Tag != null ) {
                        if (nd.Tag is Config.CItem) {
                            if (((Config.CItem)nd.Tag).IsArchive)
                                hdaReadEnabled = true;
                            else
                                daReadEnabled = true;
                        } else {
                            branchSelected = true;
                            break;
                        }
                    }
                }
            }
            actionRead.Enabled = daReadEnabled | hdaReadEnabled | branchSelected;
            // The cast in the last clause is reached only after daReadEnabled and Count == 1 have
            // held, which means the single selected node is a non-archive CItem.
            actionWrite.Enabled = daReadEnabled
                && cfgView.Selection.Count == 1
                && (cfgView.Selection[0].Tag as Config.CItem).accessRights != Config.OPCAccess.Read;

            cfgView.OptionsView.ShowHorzLines = serverRunning;
            cfgView.OptionsView.ShowVertLines = serverRunning;

            if (!serverRunning && cfgView.Selection.Count == 1 && cfgView.Selection[0].Tag is Config.CNode) {
                Config.CNode node = cfgView.Selection[0].Tag as Config.CNode;
                actionClone.Enabled = !node.Unique;
            }
            else
                actionClone.Enabled = false;
        }

        private void actionHelpContents_Execute(object sender, EventArgs e) {
            Help.ShowHelp(this, "GalsanorOPCHelp.chm");
        }

        /// <summary>
        /// A node whose only child has empty text in column 0 still has its ShowInTree placeholder.
        /// That child is replaced by the real children just before the node expands.
        /// </summary>
        private void cfgView_BeforeExpand(object sender, BeforeExpandEventArgs e) {
            if (e.Node.Nodes.Count == 1 && string.IsNullOrEmpty(e.Node.Nodes[0].GetDisplayText(0))) {
                cfgView.BeginUnboundLoad();
                CreateBranchSubnodes((Config.CNode)e.Node.Tag, sender as TreeList, e.Node, false, false, treeImageList);
                cfgView.EndUnboundLoad();
            }
        }


        /// <summary>
        /// A focus change is handled exactly like a selection change.
        /// </summary>
        private void cfgView_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e) {
            cfgView_SelectionChanged(null, null);
        }


        /// <summary>
        /// The property grid follows a single selection only when the node's item is linked to a
        /// tree node. With several nodes selected the grid keeps its last object, while the action
        /// states are still recomputed.
        /// </summary>
        private void cfgView_SelectionChanged(object sender, EventArgs e) {

            if (cfgView.Selection.Count == 1) {
                Config.CNode tn = cfgView.Selection[0].Tag as Config.CNode;
                if (tn != null && tn.Tag != null)
                    this.propertyGrid.SelectedObject = tn;
            }

            updateControls();
        }




        /// <summary>
        /// Over the name column (absolute index 0), the tooltip shows the node's NamePath and
        /// Description on two lines.
        /// </summary>
        private void toolTipController_GetActiveObjectInfo(
            object sender, ToolTipControllerGetActiveObjectInfoEventArgs e) {
            if (e.SelectedControl is TreeList) {
                TreeListHitInfo info = (e.SelectedControl as TreeList).CalcHitInfo( e.ControlMousePosition );
                if( info.Node != null && info.Column != null && info.Column.AbsoluteIndex == 0 
                     && info.Node.Tag != null && info.Node.Tag is Config.CNode ) {
                    Config.CNode node = info.Node.Tag as Config.CNode;
                    e.Info = new ToolTipControlInfo(node, node.NamePath + "\r\n" + node.Description);
                }                
            }
        }



        /// <summary>
        /// GetClipboardContent returns null when no cells are selected, and in that case the
        /// clipboard is left as it is.
        /// </summary>
        private void copyLogToolStripMenuItem_Click(object sender, EventArgs e) {
            DataObject dobj = logGridView.GetClipboardContent();
            if (dobj != null) {
                Clipboard.SetDataObject(dobj);
            }
        }

        private void contextMenuLogWindow_Opening(object sender, CancelEventArgs e) {
        }

        private void actionServerMessages_Execute(object sender, EventArgs e) {
            this.splitContainer_Main_Msg.Collapsed = !this.splitContainer_Main_Msg.Collapsed;
        }



        /// <summary>
        /// Walks the tree nodes, not the model, and adds every non-archive item keyed by NamePath.
        /// A path already present is skipped, so overlapping selections such as a branch and one of
        /// its own items give one entry.
        /// </summary>
        private void addWithSubitems(TreeListNode tn, Dictionary<string, TreeListNode> da_list) {
            Config.CItem item = tn.Tag as Config.CItem;
            if (item != null && ! item.IsArchive) {
                if (!da_list.ContainsKey(item.NamePath)) {
                    da_list.Add(item.NamePath, tn);
                }
            }
            if (tn.HasChildren) {
                foreach (TreeListNode nd in tn.Nodes) {
                    addWithSubitems(nd, da_list);
                }
            }
        }



        /// <summary>
        /// DA tags come from every selected node and all its descendants. HDA tags come only from
        /// directly selected archive items. If any DA tag is found, the HDA list is dropped:
        /// selecting archive item A together with branch B that holds three DA items reads those
        /// three and ignores A. HDA reads first ask for a time range. Results are written into the
        /// value, quality and timestamp cells of the matching nodes.
        /// </summary>
        private void actionRead_Execute(object sender, EventArgs e) {

            var daList = new Dictionary<string, TreeListNode>();
            var hdaList = new Dictionary<string, TreeListNode>();

            cfgView.BeginUpdate();
            var rootNodes = new List<TreeListNode>();
            foreach (TreeListNode tln in cfgView.Selection) {
                rootNodes.Add(tln);
                if (tln.Tag is Config.CItem && (tln.Tag as Config.CItem).IsArchive)
                    hdaList.Add((tln.Tag as Config.CItem).NamePath, tln);
                
            }
            // collect tags from selected nodes
            for (int rootIndex = 0; rootIndex < rootNodes.Count; rootIndex++) {
                TreeListNode tln = rootNodes[rootIndex];
                if (tln.Tag != null) {
                    // ExpandAll makes BeforeExpand replace placeholders, so addWithSubitems sees
                    // every descendant.
                    tln.ExpandAll();
                    addWithSubitems(tln, daList);
                }
            }
            cfgView.EndUpdate();

            if (daList.Count > 0)
                hdaList.Clear();

            IOTask ioTask = null;
            Dictionary<string, TreeListNode> tagNodesList = null;
            if (daList.Count > 0) {
                tagNodesList = daList;
                ioTask = new IOTaskReadDA();
            } else if( hdaList.Count > 0 ) {
                tagNodesList = hdaList;
                ioTask = new IOTaskReadHDA();
            } else {
                MessageBox.Show( "теги не выбраны", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return;
            }
            // tags[i] and treeNodes[i] form parallel arrays, and the server's output arrays follow
            // the same index i.
            ioTask.tags = new string[tagNodesList.Count];
            ioTask.treeNodes = new TreeListNode[tagNodesList.Count];
            int tagsCounter = 0;
            foreach( KeyValuePair<string, TreeListNode> pair in tagNodesList) {
                ioTask.tags[tagsCounter] = pair.Key;
                ioTask.treeNodes[tagsCounter] = pair.Value;
                tagsCounter++;
            }

            // prompt user for history search parameters
            if (hdaList.Count > 0) {
                if (timeEntryForm == null)
                    timeEntryForm = new TimeEntryForm();
                if (timeEntryForm.ShowDialog() == DialogResult.OK) {
                    (ioTask as IOTaskReadHDA).start = timeEntryForm.Start;
                    (ioTask as IOTaskReadHDA).end = timeEntryForm.End;
                    (ioTask as IOTaskReadHDA).numValues = timeEntryForm.NumValues;
                    (ioTask as IOTaskReadHDA).includeBounds = timeEntryForm.IncludeBounds;                               
                }
                else {
                    tagNodesList.Clear();
                }
            }
            
            // Also reached when the time-range dialog is cancelled, because the HDA list is
            // cleared then.
            if( tagNodesList.Count == 0) return;    // у всех веток выбранно Disabled

            // read data
            object ioResult;
            DialogResult dialogRes;
            doUiIo( ioTask, out ioResult, out dialogRes );           
            
            if( ioResult is Exception ) {
                System.Windows.Forms.MessageBox.Show( ( ioResult as Exception).Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
                return;
            }

            // Results are applied only when the wait dialog closed with OK and the worker's result
            // is an int.
            if (dialogRes == System.Windows.Forms.DialogResult.OK && ioResult is int) {
                cfgView.BeginUpdate();
                int dataItemIndex = -1;
                foreach (KeyValuePair<string, TreeListNode> pair in tagNodesList) {
                    dataItemIndex++;
                    if( ioTask is IOTaskReadDA) {

                        IOTaskReadDA task = ioTask as IOTaskReadDA;
                        TreeListNode lstNode = ioTask.treeNodes[dataItemIndex];
                        if (lstNode != null) {
                            // The value is formatted with the per-tag format the server returned,
                            // and the timestamp is converted to local time.
                            lstNode.SetValue("value", Utils.opcValueToString(task.Values[dataItemIndex], task.Formats[dataItemIndex]));
                            lstNode.SetValue("quality", task.Qualities[dataItemIndex].ToString());
                            lstNode.SetValue("timestamp", task.Timestamps[dataItemIndex].ToLocalTime().ToString());
                        }
                    } else if (ioTask is IOTaskReadHDA) {
                        var hdaRead = (IOTaskReadHDA)ioTask;
                        Meters.HistoricalSeries series = hdaRead.result[dataItemIndex];
                        for ( int j = 0; j < series.Data.Count; j++) {
                            // The series' timestamps are converted to local time in place, before
                            // the series is stored in the cell.
                            series.Data[j].Timestamp = series.Data[j].Timestamp.ToLocalTime();
                        }

                        string resultText;
                        int hresult = hdaRead.errors[dataItemIndex];
                        // Known HRESULTs show by name; anything else shows as eight hex digits,
                        // for example 0xC0040007.
                        switch (hresult) {
                            case HRESULTS.S_OK:
                                resultText = "S_OK";
                                break;
                            case HRESULTS.S_FALSE://      ((unsigned long)0x0000001L)
                                resultText = "S_FALSE";
                                break;
                            case HRESULTS.OPC_S_NODATA:
                                resultText = "OPC_S_NODATA";
                                break;
                            case HRESULTS.E_FAIL://       ((unsigned long)0x80004005L)
                                resultText = "E_FAIL";
                                break;
                            default:
                                resultText = "0x" + hdaRead.errors[dataItemIndex].ToString("X8");
                                break;
                        }

                        TreeListNode lstNode = ioTask.treeNodes[dataItemIndex];
                        if (lstNode != null) {

                            lstNode.SetValue("value", new MyHDASeries(hdaRead.result[dataItemIndex]));
                            lstNode.SetValue("quality", resultText);
                            // An open start shows "<--", a zero value count shows "..", and an
                            // open end shows "-->". An HDA read with both ends open and 10 values
                            // shows "<-- [10] -->".
                            string intervalStr = string.Format("{0} {1} {2}",
                                                (hdaRead.start != DateTime.MinValue ? hdaRead.start.ToString() : "<--"),
                                                hdaRead.numValues > 0 ? "[" + hdaRead.numValues.ToString() + "]" : "..",
                                                (hdaRead.end != DateTime.MinValue ? hdaRead.end.ToString() : "-->"));
                            lstNode.SetValue("timestamp", intervalStr);
                        }
                    }
                }
                cfgView.EndUpdate();
            }
        }



        /// <summary>
        /// Wired to the wait form's cancel action; it asks the server to stop the request in
        /// progress.
        /// </summary>
        private void UI_IO_Cancelled(object sender, EventArgs e) {
            this.srvClient.UI_CancelIO();
        }

        /// <summary>
        /// BackgroundWorker raises this event on the UI thread. Setting DialogResult closes the
        /// modal wait form and lets doUiIo continue.
        /// </summary>
        private void workerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            uiResult = e.Result;
            waitForm.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs one request on a worker thread while a modal wait form blocks the UI. Completion is
        /// posted back to the UI thread, so it cannot fire before ShowDialog starts pumping
        /// messages. dialogRes is whatever ShowDialog returns, and ioResult is the worker's result
        /// copied from uiResult.
        /// </summary>
        private void doUiIo(IOTask ioTask, out object ioResult, out DialogResult dialogRes) {
            BackgroundWorker ioWorker = new BackgroundWorker();
            ioWorker.DoWork += doBackgroundIoTask;
            ioWorker.RunWorkerCompleted += workerCompleted;

            waitForm = new WaitForm(UI_IO_Cancelled);
            ioWorker.RunWorkerAsync(ioTask);
            dialogRes = waitForm.ShowDialog( this );
            ioWorker.Dispose();

            ioResult = uiResult;
            waitForm.Dispose();
        }

        /// <summary>
        /// Runs on the worker thread. It dispatches on the task's type and stores the server call's
        /// return value in e.Result. If a call throws, ShowException reports it and e.Result stays
        /// null, so the caller sees neither an int nor an Exception and applies nothing. Exceptions
        /// outside those calls are stored as e.Result for the caller to show.
        /// </summary>
        private void doBackgroundIoTask(object sender, DoWorkEventArgs e) {
            IOTask ioTask = e.Argument as IOTask;
            try {
                if (ioTask is IOTaskReadDA) {
                    IOTaskReadDA task = ioTask as IOTaskReadDA;
                    string[] EUs;
                    using (new RemoteCallGuard())
                        try {
                            e.Result = srvClient.UI_ReadDA(task.tags, out task.Values, out EUs, out task.Qualities, out task.Timestamps,
                                out task.Formats, out task.errors );
                        } catch (Exception ex) {
                            ShowException( ex );
                        }
                } else if (ioTask is IOTaskWriteDA) {
                    // A fresh one-element array receives the write's per-tag HRESULT through the
                    // out argument.
                    ioTask.errors = new int[1];
                    using (new RemoteCallGuard())
                        try {
                            e.Result = srvClient.UI_WriteDA( ioTask.tags[0], ((IOTaskWriteDA)ioTask).value, out ioTask.errors[0] );
                        } catch (Exception ex) {
                            ShowException( ex );
                        }
                } else if (ioTask is IOTaskReadHDA) {
                    var task = ioTask as IOTaskReadHDA;
                    // The units (EUs) that UI_ReadHDA returns are not passed back to the caller.
                    string[] EUs;
                    using (new RemoteCallGuard())
                        try {
                            e.Result = srvClient.UI_ReadHDA(
                                task.tags, task.start, task.end, task.numValues, task.includeBounds,
                                out task.result, out EUs, out task.errors );
                        } catch (Exception ex) {
                            ShowException( ex );
                        }
                }
            } catch (Exception ex) {
                e.Result = ex;
            }            
        }

        /// <summary>
        /// Writes one value to the selected non-archive item. A multi-selection is first narrowed
        /// to the focused node, which covers a right-click write. The dialog is prefilled with the
        /// value currently shown in the cell. When the write succeeds, actionRead_Execute reads the
        /// same single node back. A per-tag failure is reported as protection, invalid value, or a
        /// hex code, except for E_FAIL.
        /// </summary>
        private void actionWrite_Execute(object sender, EventArgs e) {
            // clear multiselect by right button
            if (cfgView.Selection.Count != 1) {
                cfgView.Selection.Clear();
                cfgView.FocusedNode.Selected = true;
            }
            TreeListNode tln = cfgView.Selection[0];

            Config.CNode n = tln.Tag as Config.CNode;
            if (!(n is Config.CItem) || ((Config.CItem)n).IsArchive == true) return;
                        
            var dlg = new WriteValueForm( n.NamePath );            
            object vObj = tln.GetValue( "value" );
            dlg.Value = (vObj != null ? vObj.ToString() : "");
            if (dlg.ShowDialog() != DialogResult.OK) { dlg.Dispose(); return; }
            string writeText = dlg.Value;
            dlg.Dispose();
            
            // The errors array set here is replaced by the worker before the server call fills it.
            var task = new IOTaskWriteDA { errors = new int[1], tags = new[] { n.NamePath }, value = writeText };
            object ioResult;
            DialogResult dlgRes;
            doUiIo( task, out ioResult, out dlgRes );

            // Any other outcome, such as a cancelled wait or a failed overall HRESULT, ends the
            // method without a message.
            if (dlgRes == System.Windows.Forms.DialogResult.OK && ioResult is int && HRESULTS.Succeeded((int)ioResult)) {
                if (!HRESULTS.Succeeded(task.errors[0])) {
                    string msg = "ошибка записи";
                    if (task.errors[0] == HRESULTS.OPC_E_BADRIGHTS)
                        msg += ": защита";
                    else if (task.errors[0] == HRESULTS.OPC_E_RANGE)
                        msg += ": недопустимое значение";
                    else if (task.errors[0] != HRESULTS.E_FAIL)
                        msg += " 0x" + task.errors[0].ToString("X8");
                    MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                actionRead_Execute(null, null);
            }
        }
        #endregion    ->    ¬ыполнение действий

        #region —екци€ custom draw

        /// <summary>
        /// Custom-draws the value cell of items only: background, focus rectangle, text indented 3
        /// px, and icon buttons at the right edge. The read icon sits flush right. Writable
        /// non-archive items also get the write icon just left of it. With 16 px images and the
        /// cell's right edge at 300, read spans 284–300 and write spans 268–284.
        /// </summary>
        private void cfgView_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e) {
            if (e.Column != treeListColumnValue) return;

            if (e.Node.Tag == null || !(e.Node.Tag is Config.CItem)) {
                return; //fallthrough to default                
            }
            e.Handled = true;
            var item = e.Node.Tag as Config.CItem;

            e.Appearance.DrawBackground(e.Cache, e.Bounds );
            if (e.Focused) ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds );
            var contentBounds = new Rectangle(e.Bounds.Left + 3, e.Bounds.Top, e.Bounds.Width - 3, e.Bounds.Height );
            e.Appearance.DrawString(e.Cache, e.CellText, contentBounds);

            var readImg = this.actionRead.Image;
            var writeImg = this.actionWrite.Image;

            // hovered button background
            if (e.Node == hoveredButtonsNode) {
                // The highlight is readImg.Width - 1 wide over either button and one pixel shorter
                // than the cell, so its outline stays inside the cell.
                var rect = new Rectangle( e.Bounds.Right - readImg.Width - (hoveredWrite ? writeImg.Width : 0), e.Bounds.Top, readImg.Width - 1, e.Bounds.Height - 1  );
                // The darker fill marks the press between MouseDown and the next move.
                using (var b = new SolidBrush( hoveredButtonMouseDown ? Color.FromArgb( 153, 204, 255 ) : Color.FromArgb( 194, 224, 255 ) )) {
                    e.Graphics.FillRectangle( b, rect );
                    e.Graphics.DrawRectangle( SystemPens.Highlight, rect );
                }
            }

            // button images
            e.Graphics.DrawImage(readImg, new Rectangle(e.Bounds.Right - readImg.Width, e.Bounds.Top + 2, readImg.Width, readImg.Height));
            if (!item.IsArchive && (item.accessRights == Config.OPCAccess.Write || item.accessRights == Config.OPCAccess.ReadWrite)) {
                e.Graphics.DrawImage(writeImg, new Rectangle(e.Bounds.Right - readImg.Width - writeImg.Width, e.Bounds.Top + 1, writeImg.Width, writeImg.Height));
            }
        }

        /// <summary>
        /// Clears the previous hover, repainting that cell, then hit-tests the value cell of an
        /// item. With 16 px images and the right edge at 300, x &gt; 285 hovers read. Otherwise x
        /// &gt; 268 hovers write, but only for writable non-archive items. The order matters: the
        /// read zone is checked first.
        /// </summary>
        private void cfgView_MouseMove(object sender, MouseEventArgs e) {
            if (hoveredButtonsNode != null) {
                var nd = hoveredButtonsNode;
                hoveredButtonsNode = null;
                hoveredButtonMouseDown = false;
                cfgView.InvalidateCell( nd, treeListColumnValue );
            }
            hoveredButtonsNode = null;
            var hitInfo = cfgView.CalcHitInfo(e.Location);
            if (hitInfo.Column == treeListColumnValue) {
                if (hitInfo.Node == null) {
                    return;
                }
                if (hitInfo.Node.Tag is Config.CItem) {
                    var item = hitInfo.Node.Tag as Config.CItem;
                    if (e.Location.X > hitInfo.Bounds.Right - (actionRead.Image.Width - 1)) {
                        hoveredButtonsNode = hitInfo.Node;
                        hoveredWrite = false;
                        cfgView.InvalidateCell( hoveredButtonsNode, treeListColumnValue );
                        return;
                    }
                    if (e.Location.X > hitInfo.Bounds.Right - actionRead.Image.Width - actionWrite.Image.Width &&  !item.IsArchive) {
                        if (item.accessRights == Config.OPCAccess.Write || item.accessRights == Config.OPCAccess.ReadWrite) {
                            hoveredButtonsNode = hitInfo.Node;
                            hoveredWrite = true;
                            cfgView.InvalidateCell( hoveredButtonsNode, treeListColumnValue );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A left press over a hovered button focuses the node under the cursor, so the action that
        /// runs on mouse up works on that node.
        /// </summary>
        private void cfgView_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) return;
            if (hoveredButtonsNode != null ) {
                var hitInfo = cfgView.CalcHitInfo(e.Location);
                hoveredButtonMouseDown = true;
                if (hitInfo.Node != null) {
                    cfgView.SetFocusedNode(hitInfo.Node);
                    cfgView.InvalidateCell( hitInfo.Node, treeListColumnValue );
                }
            }
        }

        /// <summary>
        /// Any button release while a button is hovered runs the hovered action.
        /// </summary>
        private void cfgView_MouseUp(object sender, MouseEventArgs e) {
            if (hoveredButtonsNode != null) {
                if (hoveredWrite)
                    actionWrite_Execute(null, null);
                else
                    actionRead_Execute(null, null);
            }
        }

        #endregion

        /// <summary>
        /// Double-clicking the value cell of an archive item that holds a loaded series opens that
        /// series in ViewHDAResults. The title is the item's path plus its description, if it has
        /// one.
        /// </summary>
        private void cfgView_DoubleClick(object sender, EventArgs e) {
            var node = cfgView.FocusedNode;
            if (cfgView.FocusedColumn == treeListColumnValue && node != null && node.Tag != null && node.Tag is Config.CItem && ((Config.CItem)node.Tag).IsArchive) {
                var hdaItem = (Config.CItem)node.Tag;
                object vObj = node.GetValue( "value" );
                if (vObj != null && vObj is Meters.HistoricalSeries) {
                    string hdaItemName = hdaItem.NamePath;
                    if (!string.IsNullOrEmpty(hdaItem.Description)) hdaItemName += " - " + hdaItem.Description;
                    var dlg = new ViewHDAResults(hdaItemName, vObj as Meters.HistoricalSeries);
                    dlg.ShowDialog();
                    dlg.Dispose();
                }
            }
        }

        /// <summary>
        /// The check is toggled by hand here. dataGridView_RowsAdded reads it to decide whether to
        /// scroll to new rows.
        /// </summary>
        private void autoScrollMenuItem_Click(object sender, EventArgs e) {
            this.autoScrollMenuItem.Checked = !this.autoScrollMenuItem.Checked;
        }

        // ѕ≈–≈–»—ќ¬ ј
        private void propertyGrid_PropertyValueChanged( object s, PropertyValueChangedEventArgs e ) {
            this.propertyGrid.Refresh();
            
            Config.CNode cNode = (Config.CNode)this.propertyGrid.SelectedObject;
            if (cNode != null && cNode.Tag != null && (cNode.Tag as TreeListNode).TreeList == this.cfgView) {
                ShowInTree(cNode, cNode.Tag as TreeListNode, false, false, treeImageList);
                if( e.ChangedItem.PropertyDescriptor.Name == "TranslateNames" || e.ChangedItem.PropertyDescriptor.Name == "GeneratePrefix" ) {
                    this.ShowConfig();
                } else if( e.ChangedItem.PropertyDescriptor.Name == "ConnectionType") {
                    this.cfgView_SelectionChanged( null, null );
                }
                
                cNode.OwnerConfig.NodePropertiesChanged();
                updateControls();
                updateTitle();
            }
        }

        // клонирование выделенного элемента
        private void actionClone_Execute( object sender, EventArgs e ) {
            Config.CNode selectedItem = cfgView.Selection[0].Tag as Config.CNode;
            if (selectedItem == null) return;

            TreeListNode parentNode = cfgView.Selection[0].ParentNode;
            Config.CNode parentItem = parentNode.Tag as Config.CNode;

            cfgView.BeginUnboundLoad();
            cfgView.BeginUpdate();
            try {
                Config.CNode clone = selectedItem.CreateCopy(parentItem);
                if (clone != null) {
                    clone.ConstrainNameUniqueness();
                    parentItem.Leafs.Add(clone);   //clone will treated in lower-level subtree copy
                    var newItems = new List<Config.CNode>();
                    CopyBranch(selectedItem, BoxState.Checked, clone, 0, newItems);

                    TreeListNode lstNd = cfgView.AppendNode((object)null, parentNode, clone);
                    ShowInTree(clone, lstNd, clone.Leafs.Count > 0, false, treeImageList);
                    updateTitle();
                    updateControls();
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            } finally {
                cfgView.EndUpdate();
                cfgView.EndUnboundLoad();
            }
        }

        /// <summary>
        /// The class column is painted as a centred icon from logImageList, looked up by the cell
        /// value's text. The keys there are Debug, Info, Warn, Error and Fatal, and no text is
        /// drawn. For a 40×18 cell and a 16×16 icon, the icon is placed 12 px in and 1 px down.
        /// </summary>
        private void dataGridView_CellPainting( object sender, DataGridViewCellPaintingEventArgs e ) {
            if (e.RowIndex < 0) return;
            if (logGridView.Columns[e.ColumnIndex].Name == msgClassColumn.Name) {
                e.Handled = true;
                e.PaintBackground( e.CellBounds, false );
                int iconPosX = e.CellBounds.X + e.CellBounds.Width / 2 - logImageList.ImageSize.Width / 2;
                int iconPosY = e.CellBounds.Y + e.CellBounds.Height / 2 - logImageList.ImageSize.Height / 2;
                if (logImageList.Images.ContainsKey(e.Value.ToString())) {
                    e.Graphics.DrawImageUnscaled( logImageList.Images[e.Value.ToString()], new Point( iconPosX, iconPosY ) );
                }                
            }
        }

        /// <summary>
        /// The log panel opens on its own only for the first row ever added, so a later collapse by
        /// the user is kept.
        /// </summary>
        bool logPopupHappened = false;
        private void dataGridView_RowsAdded( object sender, DataGridViewRowsAddedEventArgs e ) {
            if (!logPopupHappened && splitContainer_Main_Msg.Collapsed) {
                splitContainer_Main_Msg.Collapsed = false;
                logPopupHappened = true;
            }
            // Moving the current cell to the last row scrolls it into view.
            if (autoScrollMenuItem.Checked)
                logGridView.CurrentCell = logGridView[0, logGridView.Rows.Count - 1];
        }

        private void dataGridView_CellFormatting( object sender, DataGridViewCellFormattingEventArgs e ) {
            
        }

        /// <summary>
        /// Clearing also removes the trim marker row, so cbLogEvent inserts a new one the next time
        /// the cap is reached.
        /// </summary>
        private void actionClearLog_Execute( object sender, EventArgs e ) {
            this.logTable.Clear();
        }

        /// <summary>
        /// Any exception from the shutdown call is discarded without a message.
        /// </summary>
        private void actionShutdown_Execute( object sender, EventArgs e ) {            
            using( new RemoteCallGuard() )
                try {
                    this.srvClient.Shutdown();
                } catch (Exception) {                 
                }            
        }

        /// <summary>
        /// Checks uiLoaded without waiting. When it is set, it is reset, so one signal shows the
        /// window once.
        /// </summary>
        private void timerRestoreWatch_Tick( object sender, EventArgs e ) {
            if (DasMain.uiLoaded.WaitOne( 0 )) {
                DasMain.uiLoaded.Reset();
                showUi(this, null);
            }
        }

        /// <summary>
        /// The ping is sent only while the channel is Opened, so a closed or faulted channel is
        /// never pinged.
        /// </summary>
        private void timerWCFKeepalive_Tick( object sender, EventArgs e ) {
            if (this.srvClient != null && ((IClientChannel)this.srvClient).State == CommunicationState.Opened)
                this.srvClient.UI_WCF_Keepalive();
        }

        /// <summary>
        /// A right-click outside the current selection replaces it with the clicked node; inside
        /// it, a multi-selection is kept. The node is focused and the tree's context menu opens at
        /// the click point.
        /// </summary>
        private void cfgView_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                Point pos = e.Location;
                TreeListHitInfo hitInfo = cfgView.CalcHitInfo(pos);
                if (hitInfo.Node != null) {
                    
                    if (!cfgView.Selection.Contains(hitInfo.Node)) {
                        cfgView.Selection.Clear();
                        cfgView.Selection.Add(hitInfo.Node);
                    }
                    this.cfgView.FocusedNode = hitInfo.Node;
                    contextMenuTree.Show(cfgView.PointToScreen( pos ) );
                }
            }
        }

        private void serverToolStripMenuItem_DropDownOpening(object sender, EventArgs e) {
            // The check runs each time the Server menu opens, so the monitor item appears only
            // while Ctrl and Shift are held at that moment.
            bool showMonitor = (ModifierKeys.HasFlag( Keys.Shift ) && ModifierKeys.HasFlag( Keys.Control )) || System.Diagnostics.Debugger.IsAttached;    // Ctrl + Shift, or debugger attached
            monToolStripSeparator.Visible = showMonitor;
            monToolStripMenuItem.Visible = showMonitor;
        }

        private void monToolStripMenuItem_Click(object sender, EventArgs e) {
            // The form is brought to the front again after the monitor starts.
            CommMonitor.Instance.StartMonitor();
            this.BringToFront();
        }

        /// <summary>
        /// Expanding makes BeforeExpand replace placeholders throughout each selected subtree.
        /// </summary>
        private void expandAllToolStripMenuItem_Click(object sender, EventArgs e) {
            cfgView.BeginUpdate();
            foreach (TreeListNode nd in cfgView.Selection) {
                nd.ExpandAll();
            }
            cfgView.EndUpdate();
        }

        private void collapseAllToolStripMenuItem_Click(object sender, EventArgs e) {
            cfgView.BeginUpdate();
            foreach (TreeListNode nd in cfgView.Selection) {
                // Collapses every descendant of each selected node through the tree's node
                // iterator.
                cfgView.NodesIterator.DoOperation(new CollapseAllChildrenOperation(nd));
            }
            cfgView.EndUpdate();
        }

        #region IO tasks

        /// <summary>
        /// Request passed to the worker. tags and treeNodes are parallel arrays; errors receives
        /// one HRESULT per tag from the server.
        /// </summary>
        internal abstract class IOTask {
            internal TreeListNode[] treeNodes;
            internal string[] tags;
            internal int[] errors;
        }

        /// <summary>
        /// Output arrays filled by UI_ReadDA, each indexed like tags.
        /// </summary>
        internal class IOTaskReadDA : IOTask {
            internal object[] Values;
            internal Core.OPCQuality[] Qualities;
            internal DateTime[] Timestamps;
            internal string[] Formats;
        }

        /// <summary>
        /// start and end are shown as open when they equal DateTime.MinValue, and a numValues of 0
        /// is shown as no count. result holds one series per tag.
        /// </summary>
        internal class IOTaskReadHDA : IOTask {
            internal DateTime start;
            internal DateTime end;
            internal int numValues;
            internal bool includeBounds;
            internal Meters.HistoricalSeries[] result;
        }

        internal class IOTaskWriteDA : IOTask {
            /// <summary>
            /// The value to write, taken as entered in the dialog text.
            /// </summary>
            internal string value;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds the timers, image lists, context menus and other components that Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and binds menu items and buttons to the Crad actions through
        /// actionList.SetAction. Setting an action's Enabled therefore changes every item bound to
        /// it.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.contextMenuTree = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.addBranchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mruListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shutdownServerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.serverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.readTagMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeTagMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.messageLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoScrollMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.abcToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.monToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.monToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.справкаToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpAboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuTray = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openUiTrayItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeUiTrayItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shutdownServerTrayItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripServer = new System.Windows.Forms.ToolStrip();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.createConfigButton = new System.Windows.Forms.ToolStripButton();
            this.openConfigButton = new System.Windows.Forms.ToolStripButton();
            this.saveConfigButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.addLeafButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.deleteButton = new System.Windows.Forms.ToolStripButton();
            this.runButton = new System.Windows.Forms.ToolStripButton();
            this.stopButton = new System.Windows.Forms.ToolStripButton();
            this.actionList = new Crad.Windows.Forms.Actions.ActionList();
            this.actionEditAdd = new Crad.Windows.Forms.Actions.Action();
            this.actionEditAddBranch = new Crad.Windows.Forms.Actions.Action();
            this.actionClone = new Crad.Windows.Forms.Actions.Action();
            this.actionEditDelete = new Crad.Windows.Forms.Actions.Action();
            this.actionFileNew = new Crad.Windows.Forms.Actions.Action();
            this.actionFileOpen = new Crad.Windows.Forms.Actions.Action();
            this.actionFileSave = new Crad.Windows.Forms.Actions.Action();
            this.actionFileSaveAs = new Crad.Windows.Forms.Actions.Action();
            this.actionFileExitUI = new Crad.Windows.Forms.Actions.Action();
            this.actionShutdown = new Crad.Windows.Forms.Actions.Action();
            this.actionServerRun = new Crad.Windows.Forms.Actions.Action();
            this.actionServerStop = new Crad.Windows.Forms.Actions.Action();
            this.actionRead = new Crad.Windows.Forms.Actions.Action();
            this.actionWrite = new Crad.Windows.Forms.Actions.Action();
            this.actionShowLog = new Crad.Windows.Forms.Actions.Action();
            this.actionClearLog = new Crad.Windows.Forms.Actions.Action();
            this.actionHelpContents = new Crad.Windows.Forms.Actions.Action();
            this.actionHelpAbout = new Crad.Windows.Forms.Actions.AboutAction();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuLogWindow = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer_Tree_Properties = new DevExpress.XtraEditors.SplitContainerControl();
            this.cfgView = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumnNode = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumnValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumnQuality = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumnTimestamp = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabelOpc = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelDA = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelHDA = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer_Main_Msg = new DevExpress.XtraEditors.SplitContainerControl();
            this.logGridView = new System.Windows.Forms.DataGridView();
            this.timeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.msgClassColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.facilityColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.entityColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.messageColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.extInfoColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStripTree = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.imageListTreeButtons = new System.Windows.Forms.ImageList(this.components);
            this.defaultLookAndFeel = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.logImageList = new System.Windows.Forms.ImageList(this.components);
            this.defaultToolTipController = new DevExpress.Utils.DefaultToolTipController(this.components);
            this.timerRestoreForm = new System.Windows.Forms.Timer(this.components);
            this.timerWCFKeepalive = new System.Windows.Forms.Timer(this.components);
            this.contextMenuTree.SuspendLayout();
            this.menuStrip.SuspendLayout();
            this.contextMenuTray.SuspendLayout();
            this.toolStripServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.actionList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.actionHelpAbout)).BeginInit();
            this.contextMenuLogWindow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Tree_Properties)).BeginInit();
            this.splitContainer_Tree_Properties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cfgView)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Main_Msg)).BeginInit();
            this.splitContainer_Main_Msg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logGridView)).BeginInit();
            this.toolStripTree.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuTree
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.contextMenuTree, DevExpress.Utils.DefaultBoolean.Default);
            this.contextMenuTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.addBranchToolStripMenuItem,
            this.toolStripSeparator10,
            this.copyToolStripMenuItem,
            this.toolStripSeparator7,
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator12,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator17,
            this.expandAllToolStripMenuItem,
            this.collapseAllToolStripMenuItem});
            this.contextMenuTree.Name = "contextMenuTree";
            this.contextMenuTree.Size = new System.Drawing.Size(189, 204);
            // 
            // addToolStripMenuItem
            // 
            this.actionList.SetAction(this.addToolStripMenuItem, this.actionEditAdd);
            this.addToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2});
            this.addToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addToolStripMenuItem.Image")));
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.addToolStripMenuItem.Text = "Добавить элемент";
            this.addToolStripMenuItem.DropDownOpening += new System.EventHandler(this.addElement_Opening);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(57, 6);
            // 
            // addBranchToolStripMenuItem
            // 
            this.actionList.SetAction(this.addBranchToolStripMenuItem, this.actionEditAddBranch);
            this.addBranchToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("addBranchToolStripMenuItem.Image")));
            this.addBranchToolStripMenuItem.Name = "addBranchToolStripMenuItem";
            this.addBranchToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.addBranchToolStripMenuItem.Text = "Добавить ветвь";
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(185, 6);
            // 
            // copyToolStripMenuItem
            // 
            this.actionList.SetAction(this.copyToolStripMenuItem, this.actionClone);
            this.copyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyToolStripMenuItem.Image")));
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+D";
            this.copyToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.copyToolStripMenuItem.Text = "Клонировать";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(185, 6);
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Enabled = false;
            this.cutToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("cutToolStripMenuItem.Image")));
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.cutToolStripMenuItem.Text = "Вырезать";
            this.cutToolStripMenuItem.Visible = false;
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Enabled = false;
            this.pasteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("pasteToolStripMenuItem.Image")));
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.pasteToolStripMenuItem.Text = "Вставить";
            this.pasteToolStripMenuItem.Visible = false;
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(185, 6);
            this.toolStripSeparator12.Visible = false;
            // 
            // deleteToolStripMenuItem
            // 
            this.actionList.SetAction(this.deleteToolStripMenuItem, this.actionEditDelete);
            this.deleteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteToolStripMenuItem.Image")));
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.deleteToolStripMenuItem.Text = "Удалить";
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            this.toolStripSeparator17.Size = new System.Drawing.Size(185, 6);
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Image = global::Galsanor.DAS.Properties.Resources.expand;
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            this.expandAllToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.expandAllToolStripMenuItem.Text = "Развернуть всё";
            this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.expandAllToolStripMenuItem_Click);
            // 
            // collapseAllToolStripMenuItem
            // 
            this.collapseAllToolStripMenuItem.Image = global::Galsanor.DAS.Properties.Resources.collapse;
            this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
            this.collapseAllToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.collapseAllToolStripMenuItem.Text = "Свернуть всё";
            this.collapseAllToolStripMenuItem.Click += new System.EventHandler(this.collapseAllToolStripMenuItem_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.AddExtension = false;
            this.openFileDialog.DefaultExt = "osc";
            this.openFileDialog.Filter = "Конфигурация OPC сервера (*.ocf) | *.ocf";
            this.openFileDialog.RestoreDirectory = true;
            this.openFileDialog.ShowHelp = true;
            // 
            // menuStrip
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.menuStrip, DevExpress.Utils.DefaultBoolean.Default);
            this.menuStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.serverToolStripMenuItem,
            this.справкаToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.menuStrip.Size = new System.Drawing.Size(767, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem3,
            this.openToolStripMenuItem,
            this.toolStripSeparator5,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator4,
            this.mruListMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem,
            this.shutdownServerToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.fileToolStripMenuItem.Text = "Файл";
            // 
            // toolStripMenuItem3
            // 
            this.actionList.SetAction(this.toolStripMenuItem3, this.actionFileNew);
            this.toolStripMenuItem3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem3.Image")));
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.ShortcutKeyDisplayString = "Ctrl+N";
            this.toolStripMenuItem3.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.toolStripMenuItem3.Size = new System.Drawing.Size(202, 22);
            this.toolStripMenuItem3.Text = "Создать";
            // 
            // openToolStripMenuItem
            // 
            this.actionList.SetAction(this.openToolStripMenuItem, this.actionFileOpen);
            this.openToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openToolStripMenuItem.Image")));
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(202, 22);
            this.openToolStripMenuItem.Text = "Открыть";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(199, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.actionList.SetAction(this.saveToolStripMenuItem, this.actionFileSave);
            this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(202, 22);
            this.saveToolStripMenuItem.Text = "Сохранить";
            // 
            // saveAsToolStripMenuItem
            // 
            this.actionList.SetAction(this.saveAsToolStripMenuItem, this.actionFileSaveAs);
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(202, 22);
            this.saveAsToolStripMenuItem.Text = "Сохранить как...";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(199, 6);
            // 
            // mruListMenuItem
            // 
            this.mruListMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.mruListMenuItem.Name = "mruListMenuItem";
            this.mruListMenuItem.Size = new System.Drawing.Size(202, 22);
            this.mruListMenuItem.Text = "Недавние";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(199, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.actionList.SetAction(this.exitToolStripMenuItem, this.actionFileExitUI);
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(202, 22);
            this.exitToolStripMenuItem.Text = "Закрыть конфигуратор";
            // 
            // shutdownServerToolStripMenuItem
            // 
            this.actionList.SetAction(this.shutdownServerToolStripMenuItem, this.actionShutdown);
            this.shutdownServerToolStripMenuItem.Image = global::Galsanor.DAS.Properties.Resources.shutdown;
            this.shutdownServerToolStripMenuItem.Name = "shutdownServerToolStripMenuItem";
            this.shutdownServerToolStripMenuItem.Size = new System.Drawing.Size(202, 22);
            this.shutdownServerToolStripMenuItem.Text = "Выгрузить сервер";
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem4,
            this.toolStripMenuItem5,
            this.toolStripSeparator8,
            this.toolStripMenuItem8,
            this.toolStripSeparator14,
            this.toolStripMenuItem7});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.editToolStripMenuItem.Text = "Правка";
            // 
            // toolStripMenuItem4
            // 
            this.actionList.SetAction(this.toolStripMenuItem4, this.actionEditAdd);
            this.toolStripMenuItem4.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator6});
            this.toolStripMenuItem4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem4.Image")));
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItem4.Text = "Добавить элемент";
            this.toolStripMenuItem4.DropDownOpening += new System.EventHandler(this.addElement_Opening);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(57, 6);
            // 
            // toolStripMenuItem5
            // 
            this.actionList.SetAction(this.toolStripMenuItem5, this.actionEditAddBranch);
            this.toolStripMenuItem5.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem5.Image")));
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItem5.Text = "Добавить ветвь";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(185, 6);
            // 
            // toolStripMenuItem8
            // 
            this.actionList.SetAction(this.toolStripMenuItem8, this.actionClone);
            this.toolStripMenuItem8.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem8.Image")));
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.ShortcutKeyDisplayString = "Ctrl+D";
            this.toolStripMenuItem8.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.toolStripMenuItem8.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItem8.Text = "Клонировать";
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(185, 6);
            // 
            // toolStripMenuItem7
            // 
            this.actionList.SetAction(this.toolStripMenuItem7, this.actionEditDelete);
            this.toolStripMenuItem7.Image = ((System.Drawing.Image)(resources.GetObject("toolStripMenuItem7.Image")));
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(188, 22);
            this.toolStripMenuItem7.Text = "Удалить";
            // 
            // serverToolStripMenuItem
            // 
            this.serverToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.toolStripSeparator3,
            this.readTagMenuItem,
            this.writeTagMenuItem,
            this.toolStripSeparator1,
            this.messageLogToolStripMenuItem,
            this.autoScrollMenuItem,
            this.abcToolStripMenuItem,
            this.monToolStripSeparator,
            this.monToolStripMenuItem});
            this.serverToolStripMenuItem.Name = "serverToolStripMenuItem";
            this.serverToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.serverToolStripMenuItem.Text = "Сервер";
            this.serverToolStripMenuItem.DropDownOpening += new System.EventHandler(this.serverToolStripMenuItem_DropDownOpening);
            // 
            // runToolStripMenuItem
            // 
            this.actionList.SetAction(this.runToolStripMenuItem, this.actionServerRun);
            this.runToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("runToolStripMenuItem.Image")));
            this.runToolStripMenuItem.Name = "runToolStripMenuItem";
            this.runToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.runToolStripMenuItem.Text = "Запуск";
            // 
            // stopToolStripMenuItem
            // 
            this.actionList.SetAction(this.stopToolStripMenuItem, this.actionServerStop);
            this.stopToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("stopToolStripMenuItem.Image")));
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.stopToolStripMenuItem.Text = "Останов";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(227, 6);
            // 
            // readTagMenuItem
            // 
            this.actionList.SetAction(this.readTagMenuItem, this.actionRead);
            this.readTagMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("readTagMenuItem.Image")));
            this.readTagMenuItem.Name = "readTagMenuItem";
            this.readTagMenuItem.Size = new System.Drawing.Size(230, 22);
            this.readTagMenuItem.Text = "Чтение";
            // 
            // writeTagMenuItem
            // 
            this.actionList.SetAction(this.writeTagMenuItem, this.actionWrite);
            this.writeTagMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("writeTagMenuItem.Image")));
            this.writeTagMenuItem.Name = "writeTagMenuItem";
            this.writeTagMenuItem.Size = new System.Drawing.Size(230, 22);
            this.writeTagMenuItem.Text = "Запись";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(227, 6);
            // 
            // messageLogToolStripMenuItem
            // 
            this.actionList.SetAction(this.messageLogToolStripMenuItem, this.actionShowLog);
            this.messageLogToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("messageLogToolStripMenuItem.Image")));
            this.messageLogToolStripMenuItem.Name = "messageLogToolStripMenuItem";
            this.messageLogToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.messageLogToolStripMenuItem.Text = "Показать сообщения";
            // 
            // autoScrollMenuItem
            // 
            this.autoScrollMenuItem.Checked = true;
            this.autoScrollMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoScrollMenuItem.Name = "autoScrollMenuItem";
            this.autoScrollMenuItem.Size = new System.Drawing.Size(230, 22);
            this.autoScrollMenuItem.Text = "Авто-прокрутка сообщений";
            this.autoScrollMenuItem.Click += new System.EventHandler(this.autoScrollMenuItem_Click);
            // 
            // abcToolStripMenuItem
            // 
            this.actionList.SetAction(this.abcToolStripMenuItem, this.actionClearLog);
            this.abcToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("abcToolStripMenuItem.Image")));
            this.abcToolStripMenuItem.Name = "abcToolStripMenuItem";
            this.abcToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.abcToolStripMenuItem.Text = "Очистить окно сообщений";
            // 
            // monToolStripSeparator
            // 
            this.monToolStripSeparator.Name = "monToolStripSeparator";
            this.monToolStripSeparator.Size = new System.Drawing.Size(227, 6);
            this.monToolStripSeparator.Visible = false;
            // 
            // monToolStripMenuItem
            // 
            this.monToolStripMenuItem.Image = global::Galsanor.DAS.Properties.Resources.comPort;
            this.monToolStripMenuItem.Name = "monToolStripMenuItem";
            this.monToolStripMenuItem.Size = new System.Drawing.Size(230, 22);
            this.monToolStripMenuItem.Text = "Монитор";
            this.monToolStripMenuItem.Visible = false;
            this.monToolStripMenuItem.Click += new System.EventHandler(this.monToolStripMenuItem_Click);
            // 
            // справкаToolStripMenuItem
            // 
            this.справкаToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpContentsToolStripMenuItem,
            this.helpAboutToolStripMenuItem});
            this.справкаToolStripMenuItem.Name = "справкаToolStripMenuItem";
            this.справкаToolStripMenuItem.Size = new System.Drawing.Size(65, 20);
            this.справкаToolStripMenuItem.Text = "Справка";
            // 
            // helpContentsToolStripMenuItem
            // 
            this.actionList.SetAction(this.helpContentsToolStripMenuItem, this.actionHelpContents);
            this.helpContentsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("helpContentsToolStripMenuItem.Image")));
            this.helpContentsToolStripMenuItem.Name = "helpContentsToolStripMenuItem";
            this.helpContentsToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.helpContentsToolStripMenuItem.Text = "Справка";
            // 
            // helpAboutToolStripMenuItem
            // 
            this.actionList.SetAction(this.helpAboutToolStripMenuItem, this.actionHelpAbout);
            this.helpAboutToolStripMenuItem.Name = "helpAboutToolStripMenuItem";
            this.helpAboutToolStripMenuItem.Size = new System.Drawing.Size(149, 22);
            this.helpAboutToolStripMenuItem.Text = "О программе";
            // 
            // notifyIcon
            // 
            this.notifyIcon.BalloonTipText = "сервер загружен";
            this.notifyIcon.BalloonTipTitle = "OPC сервер ЛОГИКА ";
            this.notifyIcon.ContextMenuStrip = this.contextMenuTray;
            this.notifyIcon.Text = "OPC сервер ЛОГИКА";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.showUi);
            // 
            // contextMenuTray
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.contextMenuTray, DevExpress.Utils.DefaultBoolean.Default);
            this.contextMenuTray.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openUiTrayItem,
            this.closeUiTrayItem,
            this.shutdownServerTrayItem});
            this.contextMenuTray.Name = "contextMenuTray";
            this.contextMenuTray.Size = new System.Drawing.Size(209, 70);
            // 
            // openUiTrayItem
            // 
            this.openUiTrayItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.openUiTrayItem.Name = "openUiTrayItem";
            this.openUiTrayItem.Size = new System.Drawing.Size(208, 22);
            this.openUiTrayItem.Text = "Открыть конфигуратор";
            this.openUiTrayItem.Click += new System.EventHandler(this.showUi);
            // 
            // closeUiTrayItem
            // 
            this.actionList.SetAction(this.closeUiTrayItem, this.actionFileExitUI);
            this.closeUiTrayItem.Name = "closeUiTrayItem";
            this.closeUiTrayItem.Size = new System.Drawing.Size(208, 22);
            this.closeUiTrayItem.Text = "Закрыть конфигуратор";
            // 
            // shutdownServerTrayItem
            // 
            this.actionList.SetAction(this.shutdownServerTrayItem, this.actionShutdown);
            this.shutdownServerTrayItem.Image = global::Galsanor.DAS.Properties.Resources.shutdown;
            this.shutdownServerTrayItem.Name = "shutdownServerTrayItem";
            this.shutdownServerTrayItem.Size = new System.Drawing.Size(208, 22);
            this.shutdownServerTrayItem.Text = "Выгрузить сервер";
            // 
            // toolStripServer
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripServer, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripServer.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripServer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton7,
            this.toolStripButton8,
            this.toolStripSeparator9,
            this.toolStripButton11,
            this.toolStripButton12,
            this.toolStripSeparator11,
            this.toolStripButton9,
            this.toolStripButton10});
            this.toolStripServer.Location = new System.Drawing.Point(3, 49);
            this.toolStripServer.Name = "toolStripServer";
            this.toolStripServer.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStripServer.Size = new System.Drawing.Size(162, 25);
            this.toolStripServer.TabIndex = 19;
            this.toolStripServer.Text = "toolStrip2";
            // 
            // toolStripButton7
            // 
            this.actionList.SetAction(this.toolStripButton7, this.actionServerRun);
            this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton7.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton7.Image")));
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton7.Text = "Запуск";
            this.toolStripButton7.ToolTipText = "Запустить сервер";
            // 
            // toolStripButton8
            // 
            this.actionList.SetAction(this.toolStripButton8, this.actionServerStop);
            this.toolStripButton8.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton8.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton8.Image")));
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton8.Text = "Останов";
            this.toolStripButton8.ToolTipText = "Остановить сервер";
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton11
            // 
            this.actionList.SetAction(this.toolStripButton11, this.actionRead);
            this.toolStripButton11.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton11.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton11.Image")));
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton11.Text = "Чтение";
            // 
            // toolStripButton12
            // 
            this.actionList.SetAction(this.toolStripButton12, this.actionWrite);
            this.toolStripButton12.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton12.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton12.Image")));
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton12.Text = "Запись";
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButton9
            // 
            this.actionList.SetAction(this.toolStripButton9, this.actionShowLog);
            this.toolStripButton9.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton9.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton9.Image")));
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton9.Text = "Показать сообщения";
            this.toolStripButton9.ToolTipText = "Показать сообщения сервера";
            // 
            // toolStripButton10
            // 
            this.actionList.SetAction(this.toolStripButton10, this.actionClearLog);
            this.toolStripButton10.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton10.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton10.Image")));
            this.toolStripButton10.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton10.Text = "Очистить окно сообщений";
            // 
            // createConfigButton
            // 
            this.createConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.createConfigButton.Name = "createConfigButton";
            this.createConfigButton.Size = new System.Drawing.Size(23, 22);
            this.createConfigButton.Text = "toolStripButton5";
            this.createConfigButton.ToolTipText = "Создать конфигурацию";
            // 
            // openConfigButton
            // 
            this.openConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openConfigButton.Name = "openConfigButton";
            this.openConfigButton.Size = new System.Drawing.Size(23, 22);
            this.openConfigButton.Text = "toolStripButton1";
            this.openConfigButton.ToolTipText = "Загрузить конфигурацию";
            // 
            // saveConfigButton
            // 
            this.saveConfigButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.saveConfigButton.Name = "saveConfigButton";
            this.saveConfigButton.Size = new System.Drawing.Size(23, 22);
            this.saveConfigButton.Text = "toolStripButton2";
            this.saveConfigButton.ToolTipText = "Сохранить конфигурацию";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "toolStripButton1";
            // 
            // addLeafButton
            // 
            this.addLeafButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addLeafButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addLeafButton.Name = "addLeafButton";
            this.addLeafButton.Size = new System.Drawing.Size(29, 22);
            this.addLeafButton.Text = "toolStripDropDownButton1";
            this.addLeafButton.ToolTipText = "Добавить элементы конфигурации";
            this.addLeafButton.DropDownOpening += new System.EventHandler(this.addElement_Opening);
            // 
            // deleteButton
            // 
            this.deleteButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(23, 22);
            this.deleteButton.Text = "toolStripButton7";
            this.deleteButton.ToolTipText = "Удалить элемент";
            // 
            // runButton
            // 
            this.runButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runButton.Name = "runButton";
            this.runButton.Size = new System.Drawing.Size(23, 22);
            this.runButton.Text = "+";
            this.runButton.ToolTipText = "Запустить сервер";
            // 
            // stopButton
            // 
            this.stopButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(23, 22);
            this.stopButton.Text = "toolStripButton4";
            this.stopButton.ToolTipText = "Остановить сервер";
            // 
            // actionList
            // 
            this.actionList.Actions.Add(this.actionFileNew);
            this.actionList.Actions.Add(this.actionFileOpen);
            this.actionList.Actions.Add(this.actionFileSave);
            this.actionList.Actions.Add(this.actionFileSaveAs);
            this.actionList.Actions.Add(this.actionFileExitUI);
            this.actionList.Actions.Add(this.actionServerRun);
            this.actionList.Actions.Add(this.actionServerStop);
            this.actionList.Actions.Add(this.actionEditAdd);
            this.actionList.Actions.Add(this.actionHelpAbout);
            this.actionList.Actions.Add(this.actionEditAddBranch);
            this.actionList.Actions.Add(this.actionEditDelete);
            this.actionList.Actions.Add(this.actionHelpContents);
            this.actionList.Actions.Add(this.actionShowLog);
            this.actionList.Actions.Add(this.actionClearLog);
            this.actionList.Actions.Add(this.actionRead);
            this.actionList.Actions.Add(this.actionWrite);
            this.actionList.Actions.Add(this.actionClone);
            this.actionList.Actions.Add(this.actionShutdown);
            this.actionList.ContainerControl = this;
            // 
            // actionEditAdd
            // 
            this.actionEditAdd.Image = ((System.Drawing.Image)(resources.GetObject("actionEditAdd.Image")));
            this.actionEditAdd.Text = "Добавить элемент";
            this.actionEditAdd.ToolTipText = "Добавить элемент конфигурации";
            // 
            // actionEditAddBranch
            // 
            this.actionEditAddBranch.Image = ((System.Drawing.Image)(resources.GetObject("actionEditAddBranch.Image")));
            this.actionEditAddBranch.Text = "Добавить ветвь";
            this.actionEditAddBranch.Execute += new System.EventHandler(this.actionEditAddBranch_Execute);
            // 
            // actionClone
            // 
            this.actionClone.Image = ((System.Drawing.Image)(resources.GetObject("actionClone.Image")));
            this.actionClone.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.actionClone.Text = "Клонировать";
            this.actionClone.ToolTipText = "Клонировать";
            this.actionClone.Execute += new System.EventHandler(this.actionClone_Execute);
            // 
            // actionEditDelete
            // 
            this.actionEditDelete.Image = ((System.Drawing.Image)(resources.GetObject("actionEditDelete.Image")));
            this.actionEditDelete.Text = "Удалить";
            this.actionEditDelete.Execute += new System.EventHandler(this.actionEditDelete_Execute);
            // 
            // actionFileNew
            // 
            this.actionFileNew.Image = ((System.Drawing.Image)(resources.GetObject("actionFileNew.Image")));
            this.actionFileNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.actionFileNew.Text = "Создать";
            this.actionFileNew.ToolTipText = "Создать новый файл конфигурации";
            this.actionFileNew.Execute += new System.EventHandler(this.actionFileNew_Execute);
            // 
            // actionFileOpen
            // 
            this.actionFileOpen.Image = ((System.Drawing.Image)(resources.GetObject("actionFileOpen.Image")));
            this.actionFileOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.actionFileOpen.Text = "Открыть";
            this.actionFileOpen.ToolTipText = "Открыть существующий файл конфигурации";
            this.actionFileOpen.Execute += new System.EventHandler(this.actionFileOpen_Execute);
            // 
            // actionFileSave
            // 
            this.actionFileSave.Image = ((System.Drawing.Image)(resources.GetObject("actionFileSave.Image")));
            this.actionFileSave.Text = "Сохранить";
            this.actionFileSave.ToolTipText = "Сохранить файл конфигурации";
            this.actionFileSave.Execute += new System.EventHandler(this.actionFileSave_Execute);
            // 
            // actionFileSaveAs
            // 
            this.actionFileSaveAs.Text = "Сохранить как...";
            this.actionFileSaveAs.ToolTipText = "Сохранить файл конфигурации с указанием имени";
            this.actionFileSaveAs.Execute += new System.EventHandler(this.actionFileSaveAs_Execute);
            // 
            // actionFileExitUI
            // 
            this.actionFileExitUI.Text = "Закрыть конфигуратор";
            this.actionFileExitUI.Execute += new System.EventHandler(this.actionFileExit_Execute);
            // 
            // actionShutdown
            // 
            this.actionShutdown.Image = global::Galsanor.DAS.Properties.Resources.shutdown;
            this.actionShutdown.Text = "Выгрузить сервер";
            this.actionShutdown.Execute += new System.EventHandler(this.actionShutdown_Execute);
            // 
            // actionServerRun
            // 
            this.actionServerRun.Image = ((System.Drawing.Image)(resources.GetObject("actionServerRun.Image")));
            this.actionServerRun.Text = "Запуск";
            this.actionServerRun.ToolTipText = "Запустить сервер";
            this.actionServerRun.Execute += new System.EventHandler(this.actionServerRun_Execute);
            // 
            // actionServerStop
            // 
            this.actionServerStop.Image = ((System.Drawing.Image)(resources.GetObject("actionServerStop.Image")));
            this.actionServerStop.Text = "Останов";
            this.actionServerStop.ToolTipText = "Остановить работу сервера";
            this.actionServerStop.Execute += new System.EventHandler(this.actionServerStop_Execute);
            // 
            // actionRead
            // 
            this.actionRead.Image = ((System.Drawing.Image)(resources.GetObject("actionRead.Image")));
            this.actionRead.Text = "Чтение";
            this.actionRead.ToolTipText = "Прочитать значение переменной";
            this.actionRead.Execute += new System.EventHandler(this.actionRead_Execute);
            // 
            // actionWrite
            // 
            this.actionWrite.Image = ((System.Drawing.Image)(resources.GetObject("actionWrite.Image")));
            this.actionWrite.Text = "Запись";
            this.actionWrite.ToolTipText = "Установить значение переменной";
            this.actionWrite.Execute += new System.EventHandler(this.actionWrite_Execute);
            // 
            // actionShowLog
            // 
            this.actionShowLog.Image = ((System.Drawing.Image)(resources.GetObject("actionShowLog.Image")));
            this.actionShowLog.Text = "Показать сообщения";
            this.actionShowLog.Execute += new System.EventHandler(this.actionServerMessages_Execute);
            // 
            // actionClearLog
            // 
            this.actionClearLog.Image = ((System.Drawing.Image)(resources.GetObject("actionClearLog.Image")));
            this.actionClearLog.Text = "Очистить окно сообщений";
            this.actionClearLog.Execute += new System.EventHandler(this.actionClearLog_Execute);
            // 
            // actionHelpContents
            // 
            this.actionHelpContents.Image = ((System.Drawing.Image)(resources.GetObject("actionHelpContents.Image")));
            this.actionHelpContents.Text = "Справка";
            this.actionHelpContents.Execute += new System.EventHandler(this.actionHelpContents_Execute);
            // 
            // actionHelpAbout
            // 
            this.actionHelpAbout.Text = "О программе";
            this.actionHelpAbout.TextPrefix = "О программе {0}...";
            this.actionHelpAbout.Execute += new System.EventHandler(this.helpAboutAction_Execute);
            // 
            // toolStripButton5
            // 
            this.actionList.SetAction(this.toolStripButton5, this.actionEditAddBranch);
            this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton5.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton5.Image")));
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton5.Text = "Добавить ветвь";
            // 
            // toolStripButton15
            // 
            this.actionList.SetAction(this.toolStripButton15, this.actionClone);
            this.toolStripButton15.AutoToolTip = false;
            this.toolStripButton15.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton15.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton15.Image")));
            this.toolStripButton15.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton15.Text = "Клонировать";
            this.toolStripButton15.ToolTipText = "Клонировать";
            // 
            // toolStripButton6
            // 
            this.actionList.SetAction(this.toolStripButton6, this.actionEditDelete);
            this.toolStripButton6.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton6.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton6.Image")));
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton6.Text = "Удалить";
            // 
            // toolStripButton2
            // 
            this.actionList.SetAction(this.toolStripButton2, this.actionFileNew);
            this.toolStripButton2.AutoToolTip = false;
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton2.Text = "Создать";
            this.toolStripButton2.ToolTipText = "Создать новый файл конфигурации";
            // 
            // toolStripButton3
            // 
            this.actionList.SetAction(this.toolStripButton3, this.actionFileOpen);
            this.toolStripButton3.AutoToolTip = false;
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton3.Image")));
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton3.Text = "Открыть";
            this.toolStripButton3.ToolTipText = "Открыть существующий файл конфигурации";
            // 
            // toolStripButton4
            // 
            this.actionList.SetAction(this.toolStripButton4, this.actionFileSave);
            this.toolStripButton4.AutoToolTip = false;
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton4.Image")));
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton4.Text = "Сохранить";
            this.toolStripButton4.ToolTipText = "Сохранить файл конфигурации";
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.AutoToolTip = false;
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.Size = new System.Drawing.Size(29, 22);
            this.toolStripDropDownButton1.Text = "Добавить элемент";
            this.toolStripDropDownButton1.ToolTipText = "Добавить элемент конфигурации";
            this.toolStripDropDownButton1.DropDownOpening += new System.EventHandler(this.addElement_Opening);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "ocf";
            this.saveFileDialog.Filter = "Конфигурация OPC сервера (*.ocf) | *.ocf";
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "blank");
            this.treeImageList.Images.SetKeyName(1, "bus");
            this.treeImageList.Images.SetKeyName(2, "gas");
            this.treeImageList.Images.SetKeyName(3, "energy");
            this.treeImageList.Images.SetKeyName(4, "heat");
            this.treeImageList.Images.SetKeyName(5, "offline");
            this.treeImageList.Images.SetKeyName(6, "serial");
            this.treeImageList.Images.SetKeyName(7, "modem");
            this.treeImageList.Images.SetKeyName(8, "tcp");
            this.treeImageList.Images.SetKeyName(9, "server");
            this.treeImageList.Images.SetKeyName(10, "sys_ch");
            this.treeImageList.Images.SetKeyName(11, "pipe");
            this.treeImageList.Images.SetKeyName(12, "structure");
            this.treeImageList.Images.SetKeyName(13, "tag");
            this.treeImageList.Images.SetKeyName(14, "tag_array");
            this.treeImageList.Images.SetKeyName(15, "archive");
            this.treeImageList.Images.SetKeyName(16, "udp");
            this.treeImageList.Images.SetKeyName(17, "group");
            this.treeImageList.Images.SetKeyName(18, "radius");
            this.treeImageList.Images.SetKeyName(19, "flow");
            // 
            // contextMenuLogWindow
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.contextMenuLogWindow, DevExpress.Utils.DefaultBoolean.Default);
            this.contextMenuLogWindow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyLogToolStripMenuItem});
            this.contextMenuLogWindow.Name = "contextMenuStrip1";
            this.contextMenuLogWindow.Size = new System.Drawing.Size(140, 26);
            this.contextMenuLogWindow.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuLogWindow_Opening);
            // 
            // copyLogToolStripMenuItem
            // 
            this.copyLogToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("copyLogToolStripMenuItem.Image")));
            this.copyLogToolStripMenuItem.Name = "copyLogToolStripMenuItem";
            this.copyLogToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this.copyLogToolStripMenuItem.Text = "Копировать";
            this.copyLogToolStripMenuItem.Click += new System.EventHandler(this.copyLogToolStripMenuItem_Click);
            // 
            // splitContainer_Tree_Properties
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.splitContainer_Tree_Properties, DevExpress.Utils.DefaultBoolean.Default);
            this.splitContainer_Tree_Properties.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitContainer_Tree_Properties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer_Tree_Properties.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitContainer_Tree_Properties.Location = new System.Drawing.Point(0, 0);
            this.splitContainer_Tree_Properties.Name = "splitContainer_Tree_Properties";
            this.splitContainer_Tree_Properties.Panel1.Controls.Add(this.cfgView);
            this.splitContainer_Tree_Properties.Panel1.Text = "Panel1";
            this.splitContainer_Tree_Properties.Panel2.Controls.Add(this.propertyGrid);
            this.splitContainer_Tree_Properties.Panel2.Text = "Panel2";
            this.splitContainer_Tree_Properties.Size = new System.Drawing.Size(759, 296);
            this.splitContainer_Tree_Properties.SplitterPosition = 305;
            this.splitContainer_Tree_Properties.TabIndex = 19;
            this.splitContainer_Tree_Properties.Text = "splitContainerControl1";
            // 
            // cfgView
            // 
            this.cfgView.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumnNode,
            this.treeListColumnValue,
            this.treeListColumnQuality,
            this.treeListColumnTimestamp});
            this.cfgView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cfgView.Location = new System.Drawing.Point(0, 0);
            this.cfgView.Name = "cfgView";
            this.cfgView.OptionsBehavior.CloseEditorOnLostFocus = false;
            this.cfgView.OptionsBehavior.ImmediateEditor = false;
            this.cfgView.OptionsBehavior.ResizeNodes = false;
            this.cfgView.OptionsSelection.MultiSelect = true;
            this.cfgView.OptionsView.ShowColumns = false;
            this.cfgView.OptionsView.ShowHorzLines = false;
            this.cfgView.OptionsView.ShowIndicator = false;
            this.cfgView.OptionsView.ShowVertLines = false;
            this.cfgView.SelectImageList = this.treeImageList;
            this.cfgView.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowForFocusedRow;
            this.cfgView.Size = new System.Drawing.Size(442, 288);
            this.cfgView.TabIndex = 0;
            this.cfgView.BeforeExpand += new DevExpress.XtraTreeList.BeforeExpandEventHandler(this.cfgView_BeforeExpand);
            this.cfgView.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.cfgView_FocusedNodeChanged);
            this.cfgView.SelectionChanged += new System.EventHandler(this.cfgView_SelectionChanged);
            this.cfgView.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.cfgView_CustomDrawNodeCell);
            this.cfgView.DoubleClick += new System.EventHandler(this.cfgView_DoubleClick);
            this.cfgView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cfgView_KeyDown);
            this.cfgView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.cfgView_MouseClick);
            this.cfgView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cfgView_MouseDown);
            this.cfgView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.cfgView_MouseMove);
            this.cfgView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cfgView_MouseUp);
            // 
            // treeListColumnNode
            // 
            this.treeListColumnNode.Caption = "Тэг";
            this.treeListColumnNode.FieldName = "node";
            this.treeListColumnNode.MinWidth = 33;
            this.treeListColumnNode.Name = "treeListColumnNode";
            this.treeListColumnNode.OptionsColumn.AllowEdit = false;
            this.treeListColumnNode.OptionsColumn.AllowMove = false;
            this.treeListColumnNode.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumnNode.OptionsColumn.AllowSort = false;
            this.treeListColumnNode.OptionsColumn.ReadOnly = true;
            this.treeListColumnNode.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumnNode.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.String;
            this.treeListColumnNode.Visible = true;
            this.treeListColumnNode.VisibleIndex = 0;
            this.treeListColumnNode.Width = 180;
            // 
            // treeListColumnValue
            // 
            this.treeListColumnValue.AllowIncrementalSearch = false;
            this.treeListColumnValue.Caption = "Значение";
            this.treeListColumnValue.FieldName = "value";
            this.treeListColumnValue.Name = "treeListColumnValue";
            this.treeListColumnValue.OptionsColumn.AllowEdit = false;
            this.treeListColumnValue.OptionsColumn.AllowMove = false;
            this.treeListColumnValue.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumnValue.OptionsColumn.AllowSort = false;
            this.treeListColumnValue.OptionsColumn.ReadOnly = true;
            this.treeListColumnValue.Visible = true;
            this.treeListColumnValue.VisibleIndex = 1;
            this.treeListColumnValue.Width = 49;
            // 
            // treeListColumnQuality
            // 
            this.treeListColumnQuality.AllowIncrementalSearch = false;
            this.treeListColumnQuality.Caption = "Качество";
            this.treeListColumnQuality.FieldName = "quality";
            this.treeListColumnQuality.Name = "treeListColumnQuality";
            this.treeListColumnQuality.OptionsColumn.AllowEdit = false;
            this.treeListColumnQuality.OptionsColumn.AllowMove = false;
            this.treeListColumnQuality.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumnQuality.OptionsColumn.AllowSort = false;
            this.treeListColumnQuality.OptionsColumn.ReadOnly = true;
            this.treeListColumnQuality.Visible = true;
            this.treeListColumnQuality.VisibleIndex = 2;
            this.treeListColumnQuality.Width = 49;
            // 
            // treeListColumnTimestamp
            // 
            this.treeListColumnTimestamp.AllowIncrementalSearch = false;
            this.treeListColumnTimestamp.Caption = "Время";
            this.treeListColumnTimestamp.FieldName = "timestamp";
            this.treeListColumnTimestamp.Name = "treeListColumnTimestamp";
            this.treeListColumnTimestamp.OptionsColumn.AllowEdit = false;
            this.treeListColumnTimestamp.OptionsColumn.AllowMove = false;
            this.treeListColumnTimestamp.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumnTimestamp.OptionsColumn.AllowSort = false;
            this.treeListColumnTimestamp.OptionsColumn.ReadOnly = true;
            this.treeListColumnTimestamp.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.String;
            this.treeListColumnTimestamp.Visible = true;
            this.treeListColumnTimestamp.VisibleIndex = 3;
            this.treeListColumnTimestamp.Width = 51;
            // 
            // propertyGrid
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.propertyGrid, DevExpress.Utils.DefaultBoolean.Default);
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGrid.Size = new System.Drawing.Size(301, 288);
            this.propertyGrid.TabIndex = 0;
            this.propertyGrid.ToolbarVisible = false;
            this.propertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
            // 
            // statusStrip
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.statusStrip, DevExpress.Utils.DefaultBoolean.Default);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabelOpc,
            this.statusLabelDA,
            this.statusLabelHDA});
            this.statusStrip.Location = new System.Drawing.Point(0, 512);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(767, 22);
            this.statusStrip.TabIndex = 26;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusLabelOpc
            // 
            this.statusLabelOpc.AutoSize = false;
            this.statusLabelOpc.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusLabelOpc.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusLabelOpc.Name = "statusLabelOpc";
            this.statusLabelOpc.Size = new System.Drawing.Size(200, 17);
            this.statusLabelOpc.Text = "OPC";
            this.statusLabelOpc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusLabelDA
            // 
            this.statusLabelDA.AutoSize = false;
            this.statusLabelDA.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusLabelDA.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusLabelDA.Name = "statusLabelDA";
            this.statusLabelDA.Size = new System.Drawing.Size(118, 17);
            this.statusLabelDA.Text = "DA";
            this.statusLabelDA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusLabelHDA
            // 
            this.statusLabelHDA.AutoSize = false;
            this.statusLabelHDA.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusLabelHDA.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.statusLabelHDA.Name = "statusLabelHDA";
            this.statusLabelHDA.Size = new System.Drawing.Size(118, 17);
            this.statusLabelHDA.Text = "HDA";
            this.statusLabelHDA.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // toolStripContainer1
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1, DevExpress.Utils.DefaultBoolean.Default);
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1.BottomToolStripPanel, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1.ContentPanel, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer_Main_Msg);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(767, 438);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1.LeftToolStripPanel, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1.RightToolStripPanel, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            this.toolStripContainer1.Size = new System.Drawing.Size(767, 512);
            this.toolStripContainer1.TabIndex = 31;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripContainer1.TopToolStripPanel, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStrip);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripTree);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripServer);
            // 
            // splitContainer_Main_Msg
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.splitContainer_Main_Msg, DevExpress.Utils.DefaultBoolean.Default);
            this.splitContainer_Main_Msg.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitContainer_Main_Msg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer_Main_Msg.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitContainer_Main_Msg.Horizontal = false;
            this.splitContainer_Main_Msg.Location = new System.Drawing.Point(0, 0);
            this.splitContainer_Main_Msg.Name = "splitContainer_Main_Msg";
            this.splitContainer_Main_Msg.Panel1.Controls.Add(this.splitContainer_Tree_Properties);
            this.splitContainer_Main_Msg.Panel1.Text = "Panel1";
            this.splitContainer_Main_Msg.Panel2.Controls.Add(this.logGridView);
            this.splitContainer_Main_Msg.Size = new System.Drawing.Size(767, 438);
            this.splitContainer_Main_Msg.SplitterPosition = 130;
            this.splitContainer_Main_Msg.TabIndex = 20;
            this.splitContainer_Main_Msg.Text = "splitContainerControl2";
            // 
            // logGridView
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.logGridView, DevExpress.Utils.DefaultBoolean.Default);
            this.logGridView.AllowUserToAddRows = false;
            this.logGridView.AllowUserToDeleteRows = false;
            this.logGridView.AllowUserToResizeRows = false;
            this.logGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.logGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.logGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
            this.logGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.logGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.timeColumn,
            this.msgClassColumn,
            this.facilityColumn,
            this.entityColumn,
            this.messageColumn,
            this.extInfoColumn});
            this.logGridView.ContextMenuStrip = this.contextMenuLogWindow;
            this.logGridView.DefaultCellStyle = dataGridViewCellStyle1;
            this.logGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logGridView.Location = new System.Drawing.Point(0, 0);
            this.logGridView.Name = "logGridView";
            this.logGridView.ReadOnly = true;
            this.logGridView.RowHeadersVisible = false;
            this.logGridView.RowTemplate.Height = 18;
            this.logGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.logGridView.Size = new System.Drawing.Size(759, 126);
            this.logGridView.TabIndex = 0;
            this.logGridView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView_CellFormatting);
            this.logGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView_CellPainting);
            this.logGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
            // 
            // timeColumn
            // 
            this.timeColumn.DataPropertyName = "timestamp";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.25F);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.Format = "G";
            dataGridViewCellStyle1.NullValue = null;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.ButtonFace;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.timeColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.timeColumn.FillWeight = 70F;
            this.timeColumn.HeaderText = "Время";
            this.timeColumn.Name = "timeColumn";
            this.timeColumn.ReadOnly = true;
            // 
            // msgClassColumn
            // 
            this.msgClassColumn.DataPropertyName = "class";
            this.msgClassColumn.FillWeight = 20F;
            this.msgClassColumn.HeaderText = "Тип";
            this.msgClassColumn.Name = "msgClassColumn";
            this.msgClassColumn.ReadOnly = true;
            this.msgClassColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // facilityColumn
            // 
            this.facilityColumn.DataPropertyName = "facility";
            this.facilityColumn.FillWeight = 50F;
            this.facilityColumn.HeaderText = "Уровень";
            this.facilityColumn.Name = "facilityColumn";
            this.facilityColumn.ReadOnly = true;
            // 
            // entityColumn
            // 
            this.entityColumn.DataPropertyName = "entity";
            this.entityColumn.FillWeight = 70F;
            this.entityColumn.HeaderText = "Объект";
            this.entityColumn.Name = "entityColumn";
            this.entityColumn.ReadOnly = true;
            // 
            // messageColumn
            // 
            this.messageColumn.DataPropertyName = "message";
            this.messageColumn.HeaderText = "Сообщение";
            this.messageColumn.Name = "messageColumn";
            this.messageColumn.ReadOnly = true;
            // 
            // extInfoColumn
            // 
            this.extInfoColumn.DataPropertyName = "extinfo";
            this.extInfoColumn.HeaderText = "Сведения";
            this.extInfoColumn.Name = "extInfoColumn";
            this.extInfoColumn.ReadOnly = true;
            // 
            // toolStripTree
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.toolStripTree, DevExpress.Utils.DefaultBoolean.Default);
            this.toolStripTree.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripTree.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton2,
            this.toolStripButton3,
            this.toolStripButton4,
            this.toolStripSeparator16,
            this.toolStripDropDownButton1,
            this.toolStripButton5,
            this.toolStripSeparator13,
            this.toolStripButton15,
            this.toolStripSeparator15,
            this.toolStripButton6});
            this.toolStripTree.Location = new System.Drawing.Point(3, 24);
            this.toolStripTree.Name = "toolStripTree";
            this.toolStripTree.Size = new System.Drawing.Size(197, 25);
            this.toolStripTree.TabIndex = 20;
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(6, 25);
            // 
            // imageListTreeButtons
            // 
            this.imageListTreeButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTreeButtons.ImageStream")));
            this.imageListTreeButtons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTreeButtons.Images.SetKeyName(0, "btnRead");
            this.imageListTreeButtons.Images.SetKeyName(1, "btnWrite");
            // 
            // defaultLookAndFeel
            // 
            this.defaultLookAndFeel.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // logImageList
            // 
            this.logImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("logImageList.ImageStream")));
            this.logImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.logImageList.Images.SetKeyName(0, "Debug");
            this.logImageList.Images.SetKeyName(1, "Info");
            this.logImageList.Images.SetKeyName(2, "Warn");
            this.logImageList.Images.SetKeyName(3, "Error");
            this.logImageList.Images.SetKeyName(4, "Fatal");
            // 
            // defaultToolTipController
            // 
            this.defaultToolTipController.DefaultController.InitialDelay = 1000;
            this.defaultToolTipController.DefaultController.ReshowDelay = 500;
            this.defaultToolTipController.DefaultController.Rounded = true;
            this.defaultToolTipController.DefaultController.ShowBeak = true;
            this.defaultToolTipController.DefaultController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipController_GetActiveObjectInfo);
            // 
            // timerRestoreForm
            // 
            this.timerRestoreForm.Interval = 300;
            this.timerRestoreForm.Tick += new System.EventHandler(this.timerRestoreWatch_Tick);
            // 
            // timerWCFKeepalive
            // 
            this.timerWCFKeepalive.Interval = 10000;
            this.timerWCFKeepalive.Tick += new System.EventHandler(this.timerWCFKeepalive_Tick);
            // 
            // MainForm
            // 
            this.defaultToolTipController.SetAllowHtmlText(this, DevExpress.Utils.DefaultBoolean.Default);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(767, 534);
            this.Controls.Add(this.toolStripContainer1);
            this.Controls.Add(this.statusStrip);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "OpcServer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.contextMenuTree.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.contextMenuTray.ResumeLayout(false);
            this.toolStripServer.ResumeLayout(false);
            this.toolStripServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.actionList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.actionHelpAbout)).EndInit();
            this.contextMenuLogWindow.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Tree_Properties)).EndInit();
            this.splitContainer_Tree_Properties.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cfgView)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer_Main_Msg)).EndInit();
            this.splitContainer_Main_Msg.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logGridView)).EndInit();
            this.toolStripTree.ResumeLayout(false);
            this.toolStripTree.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStripButton openConfigButton;
        private System.Windows.Forms.ToolStripButton saveConfigButton;
        private System.Windows.Forms.ToolStripButton runButton;
        private System.Windows.Forms.ToolStripButton stopButton;
        private System.Windows.Forms.ToolStripButton createConfigButton;
        /// <summary>
        /// cfgView_KeyDown passes this button as the sender to actionEditDelete_Execute, which does
        /// not read it.
        /// </summary>
        private System.Windows.Forms.ToolStripButton deleteButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ContextMenuStrip contextMenuTree;
        private System.Windows.Forms.ToolStripMenuItem addBranchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripDropDownButton addLeafButton;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem справкаToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpContentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpAboutToolStripMenuItem;
        /// <summary>
        /// Tray icon. Double-clicking it or choosing openUiTrayItem from contextMenuTray calls
        /// showUi.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuTray;
        private System.Windows.Forms.ToolStripMenuItem openUiTrayItem;
        private System.Windows.Forms.ToolStrip toolStripServer;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        /// <summary>
        /// Collection of Crad actions. Each one drives the Enabled and Visible state of every menu
        /// item and button bound to it.
        /// </summary>
        private Crad.Windows.Forms.Actions.ActionList actionList;
        private Crad.Windows.Forms.Actions.Action actionFileNew;
        private Crad.Windows.Forms.Actions.Action actionFileOpen;
        private Crad.Windows.Forms.Actions.Action actionFileSave;
        private Crad.Windows.Forms.Actions.Action actionFileSaveAs;
        /// <summary>
        /// Bound to both the File menu item and the tray's close item. MainForm_Load sets its
        /// enabled and visible state together.
        /// </summary>
        private Crad.Windows.Forms.Actions.Action actionFileExitUI;
        private Crad.Windows.Forms.Actions.Action actionServerRun;
        private Crad.Windows.Forms.Actions.Action actionServerStop;
        private System.Windows.Forms.ToolStripMenuItem serverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem messageLogToolStripMenuItem;
        private Crad.Windows.Forms.Actions.Action actionEditAdd;
        private Crad.Windows.Forms.Actions.AboutAction actionHelpAbout;
        private Crad.Windows.Forms.Actions.Action actionEditAddBranch;
        private Crad.Windows.Forms.Actions.Action actionEditDelete;
        private Crad.Windows.Forms.Actions.Action actionHelpContents;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        /// <summary>
        /// Filled by mruStripMenu; updateControls ties its Enabled to actionFileOpen.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem mruListMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private Crad.Windows.Forms.Actions.Action actionShowLog;
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.ToolStripMenuItem closeUiTrayItem;
        private System.Windows.Forms.ContextMenuStrip contextMenuLogWindow;
        private System.Windows.Forms.ToolStripMenuItem copyLogToolStripMenuItem;
        /// <summary>
        /// Its image is also drawn as the in-cell read button, and its width sets the read hit zone
        /// in cfgView_MouseMove.
        /// </summary>
        private Crad.Windows.Forms.Actions.Action actionRead;
        /// <summary>
        /// Its image is also drawn as the in-cell write button, and its width sets the write hit
        /// zone.
        /// </summary>
        private Crad.Windows.Forms.Actions.Action actionWrite;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem readTagMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writeTagMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton11;
        private System.Windows.Forms.ToolStripButton toolStripButton12;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        /// <summary>
        /// Icons keyed by name, including bus connection types such as serial, modem, tcp and udp.
        /// ShowInTree falls back to "blank" for any key not found.
        /// </summary>
        internal System.Windows.Forms.ImageList treeImageList;
        private System.Windows.Forms.ImageList imageListTreeButtons;
        /// <summary>
        /// Starts checked, so new log rows scroll into view by default.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem autoScrollMenuItem;
        /// <summary>
        /// Panel2 holds the property grid, which updateControls collapses while the server is
        /// running.
        /// </summary>
        private DevExpress.XtraEditors.SplitContainerControl splitContainer_Tree_Properties;
        /// <summary>
        /// Four columns. Column 0 is the name, and columns 1–3 are filled by SetValue calls that
        /// use the field names value, quality and timestamp.
        /// </summary>
        internal DevExpress.XtraTreeList.TreeList cfgView;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumnNode;
        /// <summary>
        /// Field name "value". Reads store text or a series here, and actionWrite_Execute reads it
        /// back to prefill its dialog.
        /// </summary>
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumnValue;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumnQuality;
        /// <summary>
        /// updateControls reassigns visible indexes 1–3 whenever the columns are shown, keeping
        /// value, quality and timestamp in that order.
        /// </summary>
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumnTimestamp;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelOpc;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelDA;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelHDA;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        /// <summary>
        /// Panel2 holds the log grid. It starts collapsed and opens on Running, on the first log
        /// row, or by the show-messages action.
        /// </summary>
        private DevExpress.XtraEditors.SplitContainerControl splitContainer_Main_Msg;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private Crad.Windows.Forms.Actions.Action actionClone;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStripTree;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripButton toolStripButton15;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator15;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        /// <summary>
        /// Read-only grid bound to logTable. Rows are added only through that table.
        /// </summary>
        private System.Windows.Forms.DataGridView logGridView;
        /// <summary>
        /// Keyed Debug, Info, Warn, Error and Fatal for the log class icons drawn in
        /// dataGridView_CellPainting.
        /// </summary>
        private System.Windows.Forms.ImageList logImageList;
        private Crad.Windows.Forms.Actions.Action actionClearLog;
        private System.Windows.Forms.ToolStripMenuItem abcToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem shutdownServerTrayItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn timeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn msgClassColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn facilityColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn entityColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn messageColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn extInfoColumn;
        private Crad.Windows.Forms.Actions.Action actionShutdown;
        private System.Windows.Forms.ToolStripMenuItem shutdownServerToolStripMenuItem;
        /// <summary>
        /// Waits 1000 ms before showing a tooltip. It asks toolTipController_GetActiveObjectInfo
        /// for the text of tree nodes.
        /// </summary>
        private DevExpress.Utils.DefaultToolTipController defaultToolTipController;
        /// <summary>
        /// Ticks every 300 ms once MainForm_Load enables it.
        /// </summary>
        private System.Windows.Forms.Timer timerRestoreForm;
        /// <summary>
        /// Ticks every 10000 ms; Init enables it after the channel opens.
        /// </summary>
        private System.Windows.Forms.Timer timerWCFKeepalive;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        /// <summary>
        /// Hidden until serverToolStripMenuItem_DropDownOpening reveals it together with the
        /// monitor item.
        /// </summary>
        private System.Windows.Forms.ToolStripSeparator monToolStripSeparator;
        /// <summary>
        /// Hidden by default; it starts the communications monitor when clicked.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem monToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collapseAllToolStripMenuItem;

        #endregion
    }
}
