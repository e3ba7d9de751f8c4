/*
 * Shows a drag-and-drop question: a background image with draggable option pictures and text
 * labels, all laid out from a structure file in a per-question data folder. Initialization parses
 * the layout, builds the controls and restores earlier placements from a record file into dragPic.
 * The mouse handlers move an option while the left button is held and, on release, test its centre
 * against the drop targets. saveLocation updates dragPic, and setLocation repositions every option
 * from dragPic, so the array, not where the user let go, decides where options end up. saveFile
 * writes dragPic back to the record file.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Common;

namespace DragChoice
{
    public partial class FrmDrag : Form
    {
        /// <summary>
        /// Question folder, ending in a backslash; every data file path below is built from it.
        /// </summary>
        private string ksAppDataPath_QNo = "";
        /// <summary>
        /// Home position of each option, taken from the first structure line.
        /// </summary>
        private Point[] picPoint = null;
        private PictureBox[] PicChoice = null;
        /// <summary>
        /// Centre points of the drop targets; an option dropped near one is centred on it.
        /// </summary>
        private Point[] objPoint = null;
        /// <summary>
        /// Pointer position inside the option box at MouseDown, used as the grab offset while
        /// dragging.
        /// </summary>
        private Point downPoint = new Point();
        private string curqNo = "0";

        private Panel panel1;
        private Button btnClose;
        private Button btnRedo;
        private PictureBox pictureMain;
        private Label label1;

        /// <summary>
        /// Defaults only; initialization replaces both counts with the numbers of entries in the
        /// structure file.
        /// </summary>
        private int picCount = 2;
        private int objCount = 1;
        private Button btnRevoke;
        /// <summary>
        /// One slot per drop target: X is the target index and Y the option index, with -1 meaning
        /// empty. Filled slots stay at the front, so a slot whose X is -1 ends the searches in
        /// setLocation and saveLocation.
        /// </summary>
        private Point[] dragPic = null;//只记录选项位置，以便重做及撤回操作


        public FrmDrag()
        {
            InitializeComponent();
            this.curqNo = FileSystemOperation.ReadSingleFile(Application.StartupPath + "\\curpaperno.ini", "GB2312");
            // A base path of two characters or fewer, or one that does not exist, falls back to
            // the user's roaming ApplicationData folder.
            string appDataPath = FileSystemOperation.ReadSingleFile(Application.StartupPath + "\\ksappdatapath.ini", "GB2312");
            if (appDataPath.Length > 2 && Directory.Exists(appDataPath))
            {
                ksAppDataPath_QNo = appDataPath + "\\sydalin\\im_" + curqNo + "\\";
            }
            else {
                ksAppDataPath_QNo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\sydalin\\im_" + curqNo + "\\";
            }

            initialization();
        }

        private void initialization() {

            //读取结构
            string sFile = ksAppDataPath_QNo + "\\imtest.rar";

            //读取结构文件
            List<string> structList = FileSystemOperation.ReadMultiFileToList(sFile, "GB2312");
            structList.Add("");//自动补齐
            structList.Add("");
            structList.Add("");
            structList.Add("");

            //创建图片选项
            List<string> pList = StringOper.StrToList(structList[0], 0, ';');
            picCount = pList.Count;
            picPoint = new Point[picCount];

            for (int p = 0; p < picCount; p++)
            {
                // Each entry is "left,top", split at the comma; for example, "120,80" gives
                // (120,80).
                int thisLeft = StringOper.ObjectToInt(StringOper.GetLeftStr(pList[p], ","));
                int thisTop = StringOper.ObjectToInt(StringOper.GetRightStr(pList[p], ","));
                picPoint[p] = new Point(thisLeft, thisTop);
            }

            //创建拖放点
            List<string> oList = StringOper.StrToList(structList[1], 0, ';');
            objCount = oList.Count;
            objPoint = new Point[objCount];
            // dragPic has one slot per target, so at most objCount placements are kept.
            dragPic = new Point[objCount];

            for (int o = 0; o < objCount; o++)
            {
                int thisLeft = StringOper.ObjectToInt(StringOper.GetLeftStr(oList[o], ","));
                int thisTop = StringOper.ObjectToInt(StringOper.GetRightStr(oList[o], ","));
                objPoint[o] = new Point(thisLeft, thisTop);
            }

            //加载主背景图片
            pictureMain.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureMain.BorderStyle = BorderStyle.FixedSingle;
            // A 32bpp copy: Mono paints nothing behind the transparent options over a 24bpp image.
            using (Bitmap jpg = new Bitmap(ksAppDataPath_QNo + "\\main.jpg"))
            {
                pictureMain.Image = new Bitmap(jpg);
            }
            pictureMain.Location = new Point(0, 0);
            panel1.Location = new Point(10, 10);
            // The panel is sized to the background image, and the buttons, label and form are then
            // placed from it. For example, a 700x500 image puts the buttons at top 550 and makes
            // the form 550 + 44 + 70 = 664 high.
            panel1.Width = pictureMain.Width;
            panel1.Height = pictureMain.Height;

            btnRedo.Top = panel1.Height + 50;
            btnClose.Top = btnRedo.Top;
            btnRevoke.Top = btnRedo.Top;
            btnRevoke.Left = 30;
            btnRedo.Left = btnRevoke.Width + 30;
            btnClose.Left = panel1.Width + panel1.Left - btnClose.Width;

            //调整界面大小
            label1.Left = pictureMain.Width + 30;
            label1.Top = 10;
            this.Width = panel1.Width + 30;
            this.Height = btnRedo.Top + btnRedo.Height + 70;

            //设置选项
            PicChoice = new PictureBox[picCount];
            string labelList = structList[2];
            string labelCSS = "0";
            // An optional bracketed prefix on the third line, such as "[1]", replaces the default
            // of "0" and is stripped before the labels are parsed.
            if (!(labelList.IndexOf("]") < 0))
            {
                labelCSS = StringOper.GetMidStr(labelList, "[", "]") ;
                labelList = StringOper.GetRightStr(labelList, "]");
            }
            
            for (int p = 0; p < picCount; p++)
            {
                PictureBox pictureBoxN = new PictureBox();
                // Option images are 1.png to N.png, matched to home positions by order; Tag keeps
                // the index p for MouseUp.
                Bitmap bm = new Bitmap(ksAppDataPath_QNo + "\\" + (p + 1).ToString() + ".png");
                Bitmap bmBak = bm;
                // With the value "0", each image is redrawn into a 32bpp ARGB bitmap, and every
                // pixel whose R, G and B all exceed 240 is made transparent, so near-white
                // backgrounds drop out. Any other value keeps the image as loaded.
                if (labelCSS == "0")
                {
                    bmBak = new Bitmap(bm.Width, bm.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(bmBak))
                    {
                        g.DrawImage(bm, new Rectangle(0, 0, bmBak.Width, bmBak.Height));
                    }
                    bm.Dispose();
                    for (int h = 0; h < bmBak.Height; h++)
                    {
                        for (int w = 0; w < bmBak.Width; w++)
                        {
                            Color curColor = bmBak.GetPixel(w, h);
                            if (curColor.R > 240 && curColor.G > 240 && curColor.B > 240)
                            {
                                bmBak.SetPixel(w, h, Color.Transparent);
                            }
                        }
                    }
                    pictureBoxN.BackColor = Color.Transparent;
                }

                pictureBoxN.SizeMode = PictureBoxSizeMode.AutoSize;
                pictureBoxN.BorderStyle = BorderStyle.None;
                pictureBoxN.Image = bmBak;
                pictureBoxN.Tag = p;
                pictureBoxN.Cursor = Cursors.SizeAll;

                PicChoice[p] = pictureBoxN;
                PicChoice[p].MouseDown += new MouseEventHandler(pictureBoxN_MouseDown);
                PicChoice[p].MouseMove += new MouseEventHandler(pictureBoxN_MouseMove);
                PicChoice[p].MouseUp += new MouseEventHandler(pictureBoxN_MouseUp);

                // Options are children of pictureMain, so their locations use the background
                // image's coordinates, the same as picPoint and objPoint.
                pictureMain.Controls.Add(PicChoice[p]);
            }
            //设置文本
            List<string> lList = StringOper.StrToList(labelList, 0, ';');
            int index = 0;
            foreach (string sl in lList)
            {
                // Label entries are "left,top:text"; for example, "40,300:A" puts the text A at
                // (40,300).
                int thisLeft = StringOper.ObjectToInt(StringOper.GetLeftStr(sl, ","));
                int thisTop = StringOper.ObjectToInt(StringOper.GetMidStr(sl, ",", ":"));
                string thisText = StringOper.GetRightStr(sl, ":");

                Label inputLabel = new Label();
                inputLabel.AutoSize = true;
                inputLabel.BackColor = Color.Transparent;
                inputLabel.Location = new Point(thisLeft, thisTop);
                inputLabel.Text = thisText;
                inputLabel.Font = new Font("宋体", 11);
                pictureMain.Controls.Add(inputLabel);
                // Index 0 is the front of the z-order, so the labels sit in front of the option
                // boxes, with earlier labels frontmost.
                pictureMain.Controls.SetChildIndex(inputLabel, index++);
            }

            //读取已拖动的记录
            string sFile2 = ksAppDataPath_QNo + "\\imdrag.rar";

            string dataList = FileSystemOperation.ReadSingleFile(sFile2, "GB2312");
            // The saved record ends with ';', so that character is stripped before splitting. Each
            // "X,Y" pair fills the next dragPic slot, and the remaining slots are set to (-1,-1).
            dataList = StringOper.DelRightChar(dataList, ';');
            List<string> dList = StringOper.StrToList(dataList, 0, ';');

            for (int d = 0; d < dList.Count; d++)
            {
                int xP = StringOper.ObjectToInt(StringOper.GetLeftStr(dList[d], ","));
                int yP = StringOper.ObjectToInt(StringOper.GetRightStr(dList[d], ","));
                dragPic[d] = new Point(xP, yP);
            }

            for (int d = dList.Count; d < objCount; d++)
            {
                dragPic[d] = new Point(-1, -1);
            }

            setLocation();
        }

        /// <summary>
        /// Puts every option at its home position, then centres it on a target if a filled slot
        /// names it. For example, target (300,200) and a 60x40 option give Left 270 and Top 180.
        /// The inner search stops at the first match or the first empty slot.
        /// </summary>
        private void setLocation()
        {
            for (int p = 0; p < picCount; p++)
            {
                PicChoice[p].Location = picPoint[p];//归位显示

                for (int o = 0; o < objCount; o++)
                {
                    if (p == dragPic[o].Y)//找到位置
                    {
                        int oP = dragPic[o].X;
                        PicChoice[p].Left = objPoint[oP].X - PicChoice[p].Width / 2;
                        PicChoice[p].Top = objPoint[oP].Y - PicChoice[p].Height / 2;
                        o = objCount + 3;
                    }
                    else if (dragPic[o].X == -1)
                    {
                        o = objCount + 3;
                    }
                }
            }
        }

        /// <summary>
        /// Writes every slot, empty ones as "-1,-1;", so the file always holds objCount entries and
        /// reloads into the same slots.
        /// </summary>
        private void saveFile()
        {
            //记录选项位置文件
            System.Text.StringBuilder sbTxt = new System.Text.StringBuilder();
            for (int o = 0; o < objCount; o++)
            {
                sbTxt.Append(dragPic[o].X);
                sbTxt.Append(",");
                sbTxt.Append(dragPic[o].Y);
                sbTxt.Append(";");
            }
            string sFile2 = ksAppDataPath_QNo + "\\imdrag.rar";
            FileSystemOperation.WriteFile(sFile2, sbTxt.ToString(), "GB2312");
        }

        private void pictureBoxN_MouseDown(object sender, MouseEventArgs e)
        {
            // These coordinates are relative to the option box, not the panel.
            downPoint = new Point(e.X, e.Y);
        }

        private void pictureBoxN_MouseMove(object sender, MouseEventArgs e)
        {
            PictureBox thisBox = (PictureBox)sender;

            if (e.Button == MouseButtons.Left)
            {
                // Moving the box by the pointer's offset from downPoint keeps the grabbed spot
                // under the cursor. For example, grabbed at (10,10) with the pointer now at
                // (15,12), the box moves by (5,2).
                thisBox.Location= new Point(thisBox.Location.X + e.X-downPoint.X, thisBox.Location.Y + e.Y - downPoint.Y);
            }
        }

        private void pictureBoxN_MouseUp(object sender, MouseEventArgs e)
        {
            PictureBox thisBox = (PictureBox)sender;

            // The option's centre must lie strictly within 40 pixels of a target on both axes, and
            // only the first such target in order is taken.
            int thisCenterX = thisBox.Left + thisBox.Width / 2;
            int thisCenterY = thisBox.Top + thisBox.Height / 2;
            int diff = 40;
            // A drop that misses every target records nothing, so setLocation sends the option
            // back to its recorded target or to its home.
            for (int o = 0; o < objCount; o++)
            {
                if (thisCenterX > objPoint[o].X - diff && thisCenterX < objPoint[o].X + diff
                    && thisCenterY > objPoint[o].Y - diff && thisCenterY < objPoint[o].Y + diff)
                {
                    int thisTag = StringOper.ObjectToInt(thisBox.Tag);
                    saveLocation(o, thisTag);
                    o = objCount + 1;
                }
            }

            //归位显示选项
            setLocation();
        }

        /// <summary>
        /// First clears this option from any slot holding it, so each option is recorded at most
        /// once. It then reuses the slot for objNo or takes the first empty one. Reusing a slot
        /// overwrites the option it held, which therefore goes back home.
        /// </summary>
        private void saveLocation(int objNo, int picNo) {
            //选项移到别的位置时，原位置不再记录它
            for (int o = 0; o < objCount; o++)
            {
                if (dragPic[o].Y == picNo) dragPic[o].Y = -1;
            }
            for (int o = 0; o < objCount; o++)
            {
                if (dragPic[o].X == objNo)
                {
                    dragPic[o].Y = picNo;
                    o=objCount + 1;
                }
                else if (dragPic[o].X == -1)
                {
                    dragPic[o].X = objNo;
                    dragPic[o].Y = picNo;
                    o = objCount + 1;
                }
            }

            //显示选项的新位置
            setLocation();

            //记录选项位置文件
            saveFile();
        }

        private void btnRedo_Click(object sender, EventArgs e)
        {
            DialogResult res=MessageBox.Show("重置将清除已编辑的所有内容，请确认是否重新选择？", "重置提示",MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            if (res == DialogResult.Cancel) return;
            // Runs only after confirmation; every slot is emptied and the empty record is written
            // at once.
            for (int p = 0; p < objCount; p++)
            {
                dragPic[p] = new Point(-1, -1);
            }
            setLocation();
            saveFile();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Saves before closing so the current placements are kept for the next load.
            saveFile();
            this.Close();
        }

        private void btnRevoke_Click(object sender, EventArgs e)
        {
            // Empties the last filled slot, which undoes the most recent placement onto a
            // previously empty target. This change is not written here; the next drop, reset or
            // close writes it.
            for (int p = objCount - 1; p >= 0; p--)
            {
                if (dragPic[p].X != -1)
                {
                    dragPic[p].X = -1;
                    dragPic[p].Y = -1;
                    p = -1;
                }
            }
            setLocation();
        }
    }
}
