/*
 * Runs a Windows Forms editor for a collection of grid maps, where each cell is either empty or
 * holds an item. The toolbar dispatches by button position to new, open, save, add, delete and
 * exit handlers. They all work on shared state: mapCollection, the zero-based currentMapId, the
 * map grid of the current map, saveFileName and the isModified flag. InitMap rebuilds the panel
 * with one picture box per cell, and mouse clicks on those boxes change map and the current map's
 * item count. Handlers that replace the loaded state call CheckIsSave first, and saving requires
 * the item-kind amounts assigned through the SelectItem dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using MapEditor;
using Configuration;

namespace MapEditor {
	public class MapEditor : Form
		{
        private System.ComponentModel.IContainer components;
        private ImageList imageList;
        private ToolBar toolBar;
        private ToolBarButton toolBarButtonNew;
        private ToolBarButton toolBarButtonOpen;
        private ToolBarButton toolBarButtonAdd;
        private ToolBarButton toolBarButtonDelete;
        private ToolBarButton toolBarButtonSave;
        private System.Windows.Forms.ToolBarButton toolBarButtonExit;
        private System.Windows.Forms.Label lblMapAmount;
        private System.Windows.Forms.TextBox tbxMapAmount;
        private System.Windows.Forms.Label lblCurrentMap;
        private System.Windows.Forms.TextBox tbxCurrentMap;
        private System.Windows.Forms.Label lblMapName;
        private System.Windows.Forms.TextBox tbxMapName;
        private System.Windows.Forms.Button btnSelectItem;
        /// <summary>
        /// Grid of the current map, taken from or assigned to its MapArray; clicks write here, and
        /// it stays null until New or Open.
        /// </summary>
        private int [,] map;
        private System.Windows.Forms.Panel panelMainGround;
        private Image image;
        /// <summary>
        /// Clicks, name edits, New, Add and Delete set this flag. Only a write or a load clears
        /// it.
        /// </summary>
        private bool isModified = false;
        /// <summary>
        /// Null until a path is chosen or a file is opened; while it is null, SaveFile asks for a
        /// path and AddMap falls back to NewFile.
        /// </summary>
        private string saveFileName;
        private MapCollection mapCollection;
        /// <summary>
        /// Zero-based index into mapCollection; tbxCurrentMap shows it plus one.
        /// </summary>
        private int currentMapId;

		
		public MapEditor()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
            InitializeComponent();
		}

	
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
        {
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MapEditor));
            this.panelMainGround = new System.Windows.Forms.Panel();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.toolBarButtonNew = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonOpen = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSave = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonAdd = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonDelete = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonExit = new System.Windows.Forms.ToolBarButton();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.lblMapAmount = new System.Windows.Forms.Label();
            this.tbxMapAmount = new System.Windows.Forms.TextBox();
            this.lblCurrentMap = new System.Windows.Forms.Label();
            this.tbxCurrentMap = new System.Windows.Forms.TextBox();
            this.lblMapName = new System.Windows.Forms.Label();
            this.tbxMapName = new System.Windows.Forms.TextBox();
            this.btnSelectItem = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // panelMainGround
            // 
            this.panelMainGround.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.panelMainGround.Location = new System.Drawing.Point(0, 72);
            this.panelMainGround.Name = "panelMainGround";
            this.panelMainGround.Size = new System.Drawing.Size(688, 216);
            this.panelMainGround.TabIndex = 1;
            // 
            // toolBar
            // 
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonNew,
            this.toolBarButtonOpen,
            this.toolBarButtonSave,
            this.toolBarButtonAdd,
            this.toolBarButtonDelete,
            this.toolBarButtonExit});
            this.toolBar.ButtonSize = new System.Drawing.Size(35, 35);
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageList = this.imageList;
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(432, 41);
            this.toolBar.TabIndex = 0;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarButtonNew
            // 
            this.toolBarButtonNew.ImageIndex = 0;
            this.toolBarButtonNew.Text = "New";
            this.toolBarButtonNew.ToolTipText = "New";
            // 
            // toolBarButtonOpen
            // 
            this.toolBarButtonOpen.ImageIndex = 1;
            this.toolBarButtonOpen.Text = "Open";
            this.toolBarButtonOpen.ToolTipText = "Open";
            // 
            // toolBarButtonSave
            // 
            this.toolBarButtonSave.ImageIndex = 4;
            this.toolBarButtonSave.Text = "Save";
            this.toolBarButtonSave.ToolTipText = "Save";
            // 
            // toolBarButtonAdd
            // 
            this.toolBarButtonAdd.ImageIndex = 2;
            this.toolBarButtonAdd.Text = "Add";
            this.toolBarButtonAdd.ToolTipText = "Add";
            // 
            // toolBarButtonDelete
            // 
            this.toolBarButtonDelete.ImageIndex = 3;
            this.toolBarButtonDelete.Text = "Delete";
            this.toolBarButtonDelete.ToolTipText = "Delete";
            // 
            // toolBarButtonExit
            // 
            this.toolBarButtonExit.ImageIndex = 5;
            this.toolBarButtonExit.Text = "Exit";
            this.toolBarButtonExit.ToolTipText = "Exit";
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lblMapAmount
            // 
            this.lblMapAmount.Location = new System.Drawing.Point(0, 56);
            this.lblMapAmount.Name = "lblMapAmount";
            this.lblMapAmount.Size = new System.Drawing.Size(56, 16);
            this.lblMapAmount.TabIndex = 2;
            this.lblMapAmount.Text = "地图总数";
            // 
            // tbxMapAmount
            // 
            this.tbxMapAmount.Location = new System.Drawing.Point(56, 48);
            this.tbxMapAmount.Name = "tbxMapAmount";
            this.tbxMapAmount.ReadOnly = true;
            this.tbxMapAmount.Size = new System.Drawing.Size(30, 20);
            this.tbxMapAmount.TabIndex = 3;
            this.tbxMapAmount.Text = "";
            // 
            // lblCurrentMap
            // 
            this.lblCurrentMap.Location = new System.Drawing.Point(112, 56);
            this.lblCurrentMap.Name = "lblCurrentMap";
            this.lblCurrentMap.Size = new System.Drawing.Size(32, 16);
            this.lblCurrentMap.TabIndex = 4;
            this.lblCurrentMap.Text = "当前";
            // 
            // tbxCurrentMap
            // 
            this.tbxCurrentMap.Location = new System.Drawing.Point(144, 48);
            this.tbxCurrentMap.Name = "tbxCurrentMap";
            this.tbxCurrentMap.Size = new System.Drawing.Size(30, 20);
            this.tbxCurrentMap.TabIndex = 5;
            this.tbxCurrentMap.Text = "";
            this.tbxCurrentMap.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbxCurrentMap_KeyDown);
            // 
            // lblMapName
            // 
            this.lblMapName.Location = new System.Drawing.Point(200, 56);
            this.lblMapName.Name = "lblMapName";
            this.lblMapName.Size = new System.Drawing.Size(32, 16);
            this.lblMapName.TabIndex = 6;
            this.lblMapName.Text = "名称";
            // 
            // tbxMapName
            // 
            this.tbxMapName.Location = new System.Drawing.Point(232, 48);
            this.tbxMapName.Name = "tbxMapName";
            this.tbxMapName.TabIndex = 7;
            this.tbxMapName.Text = "";
            this.tbxMapName.TextChanged += new System.EventHandler(this.tbxMapName_TextChanged);
            // 
            // btnSelectItem
            // 
            this.btnSelectItem.Location = new System.Drawing.Point(344, 48);
            this.btnSelectItem.Name = "btnSelectItem";
            this.btnSelectItem.TabIndex = 8;
            this.btnSelectItem.Text = "图形分配";
            this.btnSelectItem.Click += new System.EventHandler(this.btnSelectItem_Click);
            // 
            // MapEditor
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(432, 286);
            this.Controls.Add(this.btnSelectItem);
            this.Controls.Add(this.tbxMapName);
            this.Controls.Add(this.lblMapName);
            this.Controls.Add(this.tbxCurrentMap);
            this.Controls.Add(this.lblCurrentMap);
            this.Controls.Add(this.tbxMapAmount);
            this.Controls.Add(this.lblMapAmount);
            this.Controls.Add(this.panelMainGround);
            this.Controls.Add(this.toolBar);
            this.Name = "MapEditor";
            this.Text = "MapEditor";
            this.Load += new System.EventHandler(this.MapEditor_Load);
            this.ResumeLayout(false);

        }
        #endregion

        #region 程序的主入口点
        [STAThread]
        static void Main() {
            Application.Run(new MapEditor());
        }
		#endregion

        /// <summary>
        /// Disposes and recreates every cell box on each call, so it must run after map,
        /// mapCollection and currentMapId point at the map to show.
        /// </summary>
        private void InitMap() {			
			this.tbxMapAmount.Text = mapCollection.Count.ToString();
			
			Map currentMap = mapCollection[currentMapId];
            // Walks from the end so the indices still to visit stay valid as children are
            // disposed.
            for (int i = panelMainGround.Controls.Count - 1; i >= 0; i--)
                panelMainGround.Controls[i].Dispose();
            panelMainGround.Controls.Clear();
            
			for (int y = 0; y < Common.MAP_HEIGHT; y++) 
			{
                for (int x = 0; x < Common.MAP_WIDTH; x++)
                    CreateControl(panelMainGround, x, y, currentMap);
            }
		}

        private void CreateControl(System.Windows.Forms.Control cc, int x, int y, Map currentMap) {

            PictureBox pictureBox = new PictureBox();
            int locationX           = x * Common.ITEM_WIDTH;
            int locationY           = y * Common.ITEM_HEIGHT;
            pictureBox.Location     = new Point(locationX, locationY);
            
            int sizeX               = Common.ITEM_WIDTH;
            int sizeY               = Common.ITEM_HEIGHT;
            // "PictureBox" is ten characters, so y=3, x=12 gives "PictureBox0312".
            // pictureBox_MouseDown reads the row from positions 10-11 and the column from 12 on,
            // so the row parse depends on y printing as exactly two digits.
            pictureBox.Name         = string.Format("PictureBox{0}{1}", y.ToString("00"), x.ToString("00"));      
            pictureBox.Size         = new System.Drawing.Size(sizeX, sizeY);
            
			// Any positive cell value shows the shared item image; a zero cell or a missing map
			// leaves the box blank.
			if (null != currentMap 
				&& null != currentMap.MapArray
				&& currentMap.MapArray[y, x] > 0) 
                pictureBox.Image    = image;
            else 
                pictureBox.Image    = null;
            

            pictureBox.MouseDown    += new MouseEventHandler(pictureBox_MouseDown);

			cc.Controls.Add(pictureBox);
		}

        private void MapEditor_Load(object sender, System.EventArgs e) {
            // The extra 80 pixels leave room above the panel for the toolbar and the text fields;
            // with 32-pixel items and a 10-cell width the client is 320 wide.
            this.ClientSize = new Size(Common.ITEM_WIDTH * Common.MAP_WIDTH, Common.ITEM_HEIGHT * Common.MAP_HEIGHT + 80);
            panelMainGround.Width   = Common.ITEM_WIDTH * Common.MAP_WIDTH;
            panelMainGround.Height  = Common.ITEM_HEIGHT * Common.MAP_HEIGHT;
            // Kept hidden until New or Open creates a map, since clicks on a cell index into map.
            panelMainGround.Visible = false;

            image = Image.FromFile(Common.MAPEDITOR_ITEM);
        }

        #region 地图中图形点击处理
        /// <summary>
        /// The left button fills an empty cell with 1 and adds one to ItemAmount; any other button
        /// clears a filled cell and subtracts one. A click that doesn't change the cell touches
        /// neither the count nor isModified.
        /// </summary>
        private void pictureBox_MouseDown(object sender, MouseEventArgs e) {
            if (MouseButtons.Left == e.Button) {
                string name = ((PictureBox)sender).Name;
                int y       = int.Parse(name.Substring(10, 2));
                int x       = int.Parse(name.Substring(12));
                if (map[y, x] < 1) {
                    isModified = true;
                    map[y, x]  = 1;
                    
                    mapCollection[currentMapId].ItemAmount += 1;

                    // reset image
                    ((PictureBox)sender).Image = image;
                }
            } else {
                string name = ((PictureBox)sender).Name;
                int y       = int.Parse(name.Substring(10, 2));
                int x       = int.Parse(name.Substring(12));
                if (map[y, x] > 0) {
                    isModified = true;
                    map[y, x]  = 0;
                    
                    mapCollection[currentMapId].ItemAmount -= 1;

                    ((PictureBox)sender).Image = null;
                }
            }
        }
        #endregion

        #region 程序底部功能切换处理
        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            // Cases follow the order of the AddRange call (New, Open, Save, Add, Delete, Exit),
            // not the image indices, so reordering the buttons changes which handler runs.
            switch(toolBar.Buttons.IndexOf(e.Button)) {
                case 0:
                    NewFile();
                    break;
                case 1:
                    OpenFile();
                    break;
                case 2:
                    SaveFile();
                    break;
                case 3:
                    AddMap();
                    break;
                case 4:
                    DeleteMap();
                    break;
				case 5:
                    Exit();
                    break;
			default : break;
            }
        }
        
        /// <summary>
        /// Offers to save first, because the lines below replace mapCollection with a single empty
        /// map.
        /// </summary>
        private void NewFile() {           
            // is save
            CheckIsSave();

            panelMainGround.Visible = true;

            // map
            map = new int[Common.MAP_HEIGHT,Common.MAP_WIDTH];

            Map newMap          = new Map();
            newMap.MapArray     = map;
            newMap.ItemAmount   = 0;

            mapCollection       = new MapCollection();
            mapCollection.Add(newMap);

            currentMapId        = 0;
            
            tbxCurrentMap.Text  = "1";
            tbxMapName.Text     = string.Empty;

            InitMap();

            // Clearing the path makes the next save ask for a file name.
            saveFileName        = null;
            isModified          = true;
        }

        private void OpenFile() {
            // is save
            CheckIsSave();

            OpenFileDialog openFileDialog = new OpenFileDialog();
			
            openFileDialog.InitialDirectory = Application.StartupPath;
            openFileDialog.Filter = "dat files (*.dat)|*.dat|All files (*.*)|*.*";
            // FilterIndex is one-based, so 2 starts the dialog on the all-files filter.
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;
			
			if(DialogResult.OK == openFileDialog.ShowDialog())
			{
				MapCollection readMaps = null;
				// A SerializationException, a result that isn't a MapCollection and an empty
				// collection all lead to the same message; other exceptions are not caught here.
				try {
					readMaps = BinFile.Read(openFileDialog.FileName) as MapCollection;
				} catch (System.Runtime.Serialization.SerializationException) {
				}

				if (null == readMaps || readMaps.Count <= 0)
					MessageBox.Show("该地图文件不正确，请确认后重试，如果你想新建地图文件，请点击新建！");
				else
				{
					saveFileName = openFileDialog.FileName;
					this.mapCollection = readMaps;
					currentMapId = 0;
					map = mapCollection[currentMapId].MapArray;
					this.tbxCurrentMap.Text     = "1";
					this.tbxMapName.Text        = mapCollection[currentMapId].Name;
					panelMainGround.Visible     = true;

					// Must follow the name assignment above, which fires tbxMapName_TextChanged
					// and sets the flag.
					isModified  = false;

					InitMap();
				}
				
			}
		}

        private void SaveFile() {
            if (null == mapCollection || mapCollection.Count <= 0)
                return;

            // Only the current map is checked for assigned item amounts; other maps in the
            // collection are written as they are.
            if (null == mapCollection[currentMapId].EachItemAmount) {
                MessageBox.Show("该地图未进行过图形分配");
            } else { 				
                // Without changes nothing is written, and a cancelled save dialog returns with the
                // flag still set.
                if (isModified) {
                    if (null == saveFileName || saveFileName.Length < 0) {
                        SaveFileDialog saveFileDialog = new SaveFileDialog();

                        saveFileDialog.Filter = "dat files (*.dat)|*.dat|All files (*.*)|*.*";
                        saveFileDialog.FilterIndex = 2;
                        saveFileDialog.RestoreDirectory = true;

                        if (DialogResult.OK == saveFileDialog.ShowDialog())
                           saveFileName = saveFileDialog.FileName;
                        else 
                           return;
                    }
                    // This is the only place a name is copied from the text box, so a name typed
                    // for one map is stored only if a save runs while that map is current.
                    mapCollection[currentMapId].Name = this.tbxMapName.Text;
                    BinFile.Write(saveFileName, mapCollection);

                    isModified = false;
                }
			}
		}

        private void AddMap() {
            
            // With no file path yet, Add starts over through NewFile rather than appending.
            if (null == saveFileName) {
                NewFile();
            } else {
                // The count before the append becomes the new map's index: with 3 maps the new one
                // gets id 3 and the box shows 4.
                currentMapId        = mapCollection.Count;
                tbxCurrentMap.Text  = (currentMapId + 1).ToString();

                // map
                map = new int[Common.MAP_HEIGHT,Common.MAP_WIDTH];
            
                Map newMap          = new Map();
                newMap.MapArray     = map;
                newMap.ItemAmount   = 0;

                mapCollection.Add(newMap);
                tbxMapName.Text     = newMap.Name;

                InitMap();
                
                isModified = true;
            }
        }

        private void DeleteMap() {
            if (null == mapCollection || mapCollection.Count <= 0)
                return;

            // Removes the current map; if that empties the collection, an empty map is added so
            // that index 0 exists afterwards.
            if (mapCollection.Count > currentMapId) 
                mapCollection.Remove(mapCollection[currentMapId]);
            
            if (mapCollection.Count <= 0) {
                // map
                map = new int[Common.MAP_HEIGHT,Common.MAP_WIDTH];

                Map newMap          = new Map();
                newMap.MapArray     = map;
                        
                mapCollection.Add(newMap);
            }
            
            currentMapId        = 0;
            map                 = mapCollection[currentMapId].MapArray;
            tbxCurrentMap.Text  = "1";
            tbxMapName.Text     = mapCollection[currentMapId].Name;

            isModified          = true;
            
            InitMap();
        }

        private void Exit() {
            // is save
            CheckIsSave();

            Dispose();
        }
        #endregion

        #region 输入当前显示的地图ID后应用处理
        /// <summary>
        /// Enter switches to the typed 1-based map number. A number below 1 is
        /// rejected, and numbers above Count return without a message. With no collection, any
        /// key clears the box.
        /// </summary>
        private void tbxCurrentMap_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (null == mapCollection || mapCollection.Count <= 0)
                this.tbxCurrentMap.Text = string.Empty;
            else if (Keys.Enter == e.KeyCode)
                if (Common.IsNumber(tbxCurrentMap.Text) && 0 < int.Parse(tbxCurrentMap.Text)) {
                    // Must run before the switch; edits it does not save stay marked unsaved.
                    CheckIsSave();
                    bool isModifiedBefore = isModified;
					
					int currentMapIdTemp = int.Parse(tbxCurrentMap.Text);
					if (mapCollection.Count < currentMapIdTemp)
						return;
                    // With three maps, typing 2 selects index 1, while typing 4 returns above
                    // after CheckIsSave has already run.
                    currentMapId = currentMapIdTemp - 1;
                    map = mapCollection[currentMapId].MapArray;
                    // The name is set before isModified is restored, since this assignment fires
                    // tbxMapName_TextChanged and would mark the maps modified.
                    this.tbxMapName.Text = mapCollection[currentMapId].Name;
                    isModified = isModifiedBefore;

                    InitMap();
                } else
                    MessageBox.Show("当前地图数不正确，请修改后重试！");
        }
        #endregion
        
        #region 地图名称文本框改变处理
        /// <summary>
        /// Assignments made in code fire this too, which is why OpenFile and the map switch set
        /// isModified again afterwards.
        /// </summary>
        private void tbxMapName_TextChanged(object sender, System.EventArgs e) {
            if (null != mapCollection)
               isModified = true;
        }
        #endregion

        /// <summary>
        /// Asks only when a collection exists and has changes. SaveFile may still write nothing,
        /// and each caller goes on with its own work regardless.
        /// </summary>
        private void CheckIsSave() {
            if (null != mapCollection             /* 地图集合非空 */
                && isModified                     /* 数据发生改变 */
                && DialogResult.OK == MessageBox.Show("您当前的地图未保存，您需要保存吗？", "确认信息",
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Warning))
                    SaveFile();
        }

        #region 按钮图形选择
        /// <summary>
        /// The dialog opens only for a positive, even ItemAmount, since SelectItem counts each
        /// assigned item twice: 6 is accepted, while 0 or 5 show the message.
        /// </summary>
        private void btnSelectItem_Click(object sender, System.EventArgs e) {
            if (null == mapCollection)
                MessageBox.Show("当前未打开任何地图文件！");
			else if (mapCollection.Count == 0 || mapCollection.Count < currentMapId)
                MessageBox.Show("当前地图文件不包含任何地图！");
            else if (mapCollection[currentMapId].ItemAmount > 0 
                && (mapCollection[currentMapId].ItemAmount % 2) == 0) {
               SelectItem si    = new SelectItem(mapCollection[currentMapId]);
                si.ShowDialog();

                // The dialog can raise the editor's flag but never clear it.
                isModified      = isModified || si.IsModified;
            } else
                MessageBox.Show("The items must large than zero and gemeled!");
        }
        #endregion
    }
}
