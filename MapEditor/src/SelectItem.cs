/*
 * Shows a modal grid where the user enters how many of each of the GRAPH_KIND_COUNT item kinds the
 * given map uses, each kind shown as a tile cut from the item sheet beside a text box. Load
 * computes the layout and InitItem builds the tiles, the boxes and a save button. The button
 * writes the entries into the map's EachItemAmount and closes the dialog only when twice their sum
 * equals the map's ItemAmount. Typing sets IsModified, which the caller reads after the dialog
 * closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace MapEditor
{
	/// <summary>
	/// 图形选择界面
	/// </summary>
	public class SelectItem : System.Windows.Forms.Form {
        /// <summary>
        /// Column count, the floor of the square root of the kind count (30 kinds give 5). It is
        /// set in Load before InitItem, because CreateControl divides by it.
        /// </summary>
        private int horizontalItemCount;
        private Configuration.Map currentMap;
        private System.ComponentModel.Container components = null;
        private bool isModified = false;


        public SelectItem(Configuration.Map map) {
			InitializeComponent();

            currentMap = map;

		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
                if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support 
		/// </summary>
		private void InitializeComponent() {
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(292, 266);
		    this.MaximizeBox = false;
		    this.MinimizeBox = false;
			this.Name = "SelectItem";
			this.Text = "SelectItem";
            this.Load += new System.EventHandler(this.SelectItem_Load);
		}
		#endregion	

        #region property
	    public bool IsModified {
	        get{ return isModified;}
	        set{ isModified = value;}
	    }
        #endregion

        #region Event
        private void SelectItem_Load(object sender, System.EventArgs e) {
            this.TopMost            = true;

            horizontalItemCount     = (int)Math.Sqrt(Common.GRAPH_KIND_COUNT);
            this.Width              = (Common.ITEM_WIDTH + 62) * horizontalItemCount;
            // Rows are the kind count over the columns plus one, each ITEM_HEIGHT + 10 high, plus
            // 30: with 30 kinds, 5 columns and 32-pixel items that is 7 * 42 + 30 = 324.
            this.Height             = (Common.GRAPH_KIND_COUNT / horizontalItemCount + 1) * (Common.ITEM_HEIGHT + 10) + 30;
            
            InitItem();
        }
        #endregion
        
        #region 界面初始化
        private void InitItem() {
            for (int x = 0; x < Common.GRAPH_KIND_COUNT; x++)
                CreateControl(this, x);

            Button buttonSubmit     = new Button();
            buttonSubmit.Name       = "buttonSubmit";
            buttonSubmit.Location   = new Point((this.Width - buttonSubmit.Width) / 2, this.Height - buttonSubmit.Height - 50);
            buttonSubmit.Text       = "保存";
            buttonSubmit.Click      += new EventHandler(buttonSubmit_Click);
            this.Controls.Add(buttonSubmit);
        }

        private void CreateControl(System.Windows.Forms.Control cc, int x) {
            Bitmap itemsPicture     = (Bitmap)Image.FromFile(Common.ITEMFILE);

            PictureBox pictureBox           = new PictureBox();
            // Kind x sits in column x % horizontalItemCount and row x / horizontalItemCount, and
            // the 60-pixel extra width leaves room for the text box placed 40 pixels right of the
            // tile. With 5 columns, kind 7 lands in column 2, row 1.
            int locationX                   = (x % horizontalItemCount) * (Common.ITEM_WIDTH + 60);
            int locationY                   = (x / horizontalItemCount) * (Common.ITEM_HEIGHT + 5);
            pictureBox.Location             = new Point(locationX, locationY);

            int sizeX                       = Common.ITEM_WIDTH;
            int sizeY                       = Common.ITEM_HEIGHT;
            pictureBox.Name                 = string.Format("PictureBox{0}", x.ToString("00"));      
            pictureBox.Size                 = new System.Drawing.Size(sizeX, sizeY);
            
            // The sheet is read as 11 tiles per row regardless of the dialog's column count, so
            // kind 13 is cut from sheet column 2, row 1.
            pictureBox.Image                = itemsPicture.Clone(new Rectangle(
                                                                       (x % 11) * Common.ITEM_WIDTH,
                                                                       (x / 11) * Common.ITEM_HEIGHT,
                                                                       Common.ITEM_WIDTH,
                                                                       Common.ITEM_HEIGHT),
                                                                       itemsPicture.PixelFormat
                                                                       );

            cc.Controls.Add(pictureBox);

            TextBox tempTextBox             = new TextBox();
            tempTextBox.Location            = new Point(locationX + 40, locationY);
            int textBoxWidth                = 50;
            int textBoxHeight               = 23;
            // buttonSubmit_Click finds each box again by this name, so the two formats must match.
            tempTextBox.Name                = string.Format("TextBox{0}", x.ToString("00"));
            tempTextBox.Size                = new System.Drawing.Size(textBoxWidth, textBoxHeight);
            // A map without assigned amounts starts with empty boxes; otherwise the array is
            // indexed by kind and must hold at least GRAPH_KIND_COUNT entries.
            if (null != currentMap.EachItemAmount)
                tempTextBox.Text            = currentMap.EachItemAmount[x].ToString();
            // Attached after the initial text is set, so filling the box doesn't mark the dialog
            // modified.
            tempTextBox.TextChanged         += new EventHandler(tempTextBox_TextChanged);
            
            cc.Controls.Add(tempTextBox);
        }
        private void tempTextBox_TextChanged(object sender, System.EventArgs e) {
            if (!isModified)
                isModified = true;
        }

        /// <summary>
        /// Values are stored into the map as they are read, so a non-numeric entry or a failed
        /// total check leaves earlier entries already written. An empty box is skipped: its stored
        /// value stays but isn't added to the total. For example, ItemAmount 6 with entries 1 and 2
        /// gives 2 + 4 = 6, and the dialog closes.
        /// </summary>
        private void buttonSubmit_Click(object sender, System.EventArgs e) {
            if (null == currentMap.EachItemAmount)
                currentMap.EachItemAmount = new int[Common.GRAPH_KIND_COUNT];

            int tempAmount = 0;
            for (int i = 0; i < Common.GRAPH_KIND_COUNT; i ++) {                
                Control tempControl = FindControl(this, string.Format("TextBox{0}", i.ToString("00")));
                if (null != tempControl) {
                    string value = tempControl.Text;
                    if (null == value || value.Length <= 0) 
                        continue;
                    // 检查是否为数字
                    if (Common.IsNumber(value) && 0 <= int.Parse(value)) {
                        currentMap.EachItemAmount[i] = int.Parse(value);
                        tempAmount +=  currentMap.EachItemAmount[i] * 2;
                    } else {
                        MessageBox.Show(string.Format("第{0}个文本档内容为非数字, 请修改后重试", i));
                        return;
                   }
                } 
            }

            // 检测是否与图形总数相等
            if (tempAmount != currentMap.ItemAmount)
                MessageBox.Show(string.Format("您所输入的图形数与您所选择的数目不相同,请核对后重试,您选择了{0},您输入了{1}", 
                    currentMap.ItemAmount.ToString(), tempAmount.ToString() ));
            else
                Close();
        }
	    #endregion

	    #region Private Function
        /// <summary>
        /// Searches only the direct children of control, comparing trimmed names without regard to
        /// case, and returns null when none match.
        /// </summary>
        private Control FindControl(Control control, string name) {
            IEnumerator ie = control.Controls.GetEnumerator();
            while (ie.MoveNext()) {
                Control _control = (Control)ie.Current;
                if (_control.Name.ToUpper().Trim() == name.ToUpper().Trim())
                    return _control;
            }
            return null;
        }
        #endregion
    }
}
