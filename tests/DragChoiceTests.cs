/*
 * UI tests for the drag form: each test lays out a question on disk, opens the form, drags option
 * pictures by calling the protected mouse handlers, and checks where the options end up and what
 * the saved placement file holds. The constructor points the form at a fresh data folder through
 * two ini files in the startup folder, and Dispose removes them. The question folder is named with
 * backslashes; where the backslash is no path separator, as the non-recursive
 * Directory.Delete(data) expects, each file is a single name beside the data folder in the temp
 * folder, so Dispose deletes by that name prefix.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DragChoice;
using Xunit;

namespace Tests
{
    public class DragChoiceTests : IDisposable
    {
        // Two options, three drop points and a label, laid under the names the form builds, backslashes and all.
        readonly string data = Path.Combine(Path.GetTempPath(), "dragchoice" + Guid.NewGuid().ToString("N"));
        readonly string question;
        FrmDrag form;

        public DragChoiceTests()
        {
            Directory.CreateDirectory(data);
            File.WriteAllText(Application.StartupPath + "\\curpaperno.ini", "7");
            File.WriteAllText(Application.StartupPath + "\\ksappdatapath.ini", data);
            question = data + "\\sydalin\\im_7\\\\";
            // The first line gives each option's home corner, the second the drop points and the
            // third the labels, each as "[option]x,y:text;"; the first test expects option 0 at
            // (20,200) and the label at (30,120).
            File.WriteAllText(question + "imtest.rar", "20,200;120,200\r\n100,50;200,50;300,50\r\n[0]30,120:拖到这里;\r\n", Encoding.GetEncoding("GB2312"));
            using (Bitmap main = new Bitmap(400, 300))
            {
                main.Save(question + "main.jpg", ImageFormat.Jpeg);
            }
            for (int i = 1; i <= 2; i++)
            {
                using (Bitmap option = new Bitmap(40, 20))
                using (Graphics g = Graphics.FromImage(option))
                {
                    // The white background lets the first test check that white comes out
                    // transparent while the red centre stays.
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Red, 10, 5, 20, 10);
                    option.Save(question + i + ".png", ImageFormat.Png);
                }
            }
        }

        public void Dispose()
        {
            if (!form.IsDisposed) form.Dispose();
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(data) + "*"))
            {
                File.Delete(file);
            }
            Directory.Delete(data);
            File.Delete(Application.StartupPath + "\\curpaperno.ini");
            File.Delete(Application.StartupPath + "\\ksappdatapath.ini");
        }

        string Placements
        {
            // Each entry is "point,option;": one per drop point, in the order points were first
            // used, with "-1,-1" for unused ones and option -1 for a point since emptied.
            get { return File.ReadAllText(question + "imdrag.rar"); }
        }

        PictureBox Main
        {
            get { return (PictureBox)form.Controls["panel1"].Controls["pictureMain"]; }
        }

        PictureBox[] Options
        {
            // The options are ordered by their int Tag, so Options[i] is option i; they are
            // children of the main picture, so their locations are in its coordinates.
            get { return Main.Controls.OfType<PictureBox>().OrderBy(o => (int)o.Tag).ToArray(); }
        }

        void Open()
        {
            form = new FrmDrag();
            form.Show();
            // DoEvents lets the form finish loading and laying out its controls before the test
            // reads them.
            Application.DoEvents();
        }

        static Point Centre(Control option)
        {
            return new Point(option.Left + option.Width / 2, option.Top + option.Height / 2);
        }

        // Presses the left button on the option, moves it so that its centre lies on the point, and lets go.
        void Drag(int option, Point to)
        {
            PictureBox box = Options[option];
            Point centre = Centre(box);
            Mouse(box, "OnMouseDown", 5, 5);
            // Mouse coordinates are relative to the option, so pressing at (5,5) and moving by the
            // centre's offset to the target puts the centre on it.
            Mouse(box, "OnMouseMove", 5 + to.X - centre.X, 5 + to.Y - centre.Y);
            Mouse(box, "OnMouseUp", 5 + to.X - centre.X, 5 + to.Y - centre.Y);
        }

        static void Mouse(Control control, string handler, int x, int y)
        {
            // OnMouseDown, OnMouseMove and OnMouseUp are protected, so reflection raises them
            // without a real pointer.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        Button Button(string name)
        {
            return (Button)form.Controls[name];
        }

        // Clicks Redo and answers its question with the named button.
        void Redo(string answer)
        {
            // The confirmation box is modal, so PerformClick blocks until it closes; this timer
            // ticks inside that modal loop every 100 ms, finds the box by its title and clicks the
            // chosen button.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "重置提示");
                if (box == null) return;
                timer.Stop();
                box.Controls.OfType<Button>().Single(b => b.Text == answer).PerformClick();
            };
            timer.Start();
            Button("btnRedo").PerformClick();
            timer.Dispose();
        }

        [Fact]
        public void OpensTheQuestionWithItsImagesLabelsAndEarlierPlacements()
        {
            // "1,1;" puts option 1 on point 1, which is why its centre is expected at (200,50).
            File.WriteAllText(question + "imdrag.rar", "1,1;");
            Open();

            Assert.Equal(new Size(400, 300), Main.Image.Size);
            Assert.Equal(new Point(20, 200), Options[0].Location);
            Assert.Equal(new Point(200, 50), Centre(Options[1]));
            Bitmap image = (Bitmap)Options[0].Image;
            Assert.Equal(0, image.GetPixel(0, 0).A);
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(20, 10).ToArgb());
            Label label = Main.Controls.OfType<Label>().Single();
            Assert.Equal("拖到这里", label.Text);
            Assert.Equal(new Point(30, 120), label.Location);
        }

        [Fact]
        public void DropsAnOptionNearAPointThereAndElsewhereBackHome()
        {
            Open();

            // (230,75) lies about 39 px from point (200,50), and the option snaps there.
            Drag(0, new Point(230, 75));
            Assert.Equal(new Point(200, 50), Centre(Options[0]));
            Assert.Equal("1,0;-1,-1;-1,-1;", Placements);

            // The nearest point is 100 px away, so the option goes back home and the saved
            // placements stay as they were.
            Drag(1, new Point(300, 150));
            Assert.Equal(new Point(120, 200), Options[1].Location);
            Assert.Equal("1,0;-1,-1;-1,-1;", Placements);
        }

        [Fact]
        public void KeepsAPlacementForEachOfMoreThanTenPoints()
        {
            // Eleven points at x = 0, 40, … 400 make the last index two digits; dragging to
            // (400,50) must save "10,1" and eleven entries.
            File.WriteAllText(question + "imtest.rar", "20,200;120,200\r\n" + string.Join(";", Enumerable.Range(0, 11).Select(i => i * 40 + ",50")));
            Open();

            Drag(1, new Point(400, 50));

            Assert.Equal("10,1;" + string.Concat(Enumerable.Repeat("-1,-1;", 10)), Placements);
        }

        [Fact]
        public void UndoTakesBackTheLastPlacement()
        {
            Open();
            Drag(0, new Point(100, 50));
            Drag(1, new Point(300, 50));

            // Undo only takes back the last drop, so option 1 goes home while option 0 stays on
            // its point.
            Button("btnRevoke").PerformClick();

            Assert.Equal(new Point(100, 50), Centre(Options[0]));
            Assert.Equal(new Point(120, 200), Options[1].Location);
        }

        [Fact]
        public void RedoClearsEveryPlacementOnlyWhenConfirmed()
        {
            Open();
            Drag(0, new Point(100, 50));
            Drag(0, new Point(200, 50));
            Drag(1, new Point(300, 50));
            // The option moved on from the first point leaves it empty.
            Assert.Equal(new Point(200, 50), Centre(Options[0]));
            Assert.Equal("0,-1;1,0;2,1;", Placements);

            Redo("Cancel");
            Assert.Equal("0,-1;1,0;2,1;", Placements);
            Assert.Equal(new Point(300, 50), Centre(Options[1]));

            Redo("OK");
            Assert.Equal("-1,-1;-1,-1;-1,-1;", Placements);
            Assert.Equal(new Point(20, 200), Options[0].Location);
            Assert.Equal(new Point(120, 200), Options[1].Location);
        }

        [Fact]
        public void SaveAndCloseWritesThePlacementsAndClosesTheWindow()
        {
            Open();
            Drag(1, new Point(300, 50));
            // Deleting the file makes the later read prove that btnClose wrote it anew.
            File.Delete(question + "imdrag.rar");

            Button("btnClose").PerformClick();

            Assert.Equal("2,1;-1,-1;-1,-1;", Placements);
            Assert.True(form.IsDisposed);
        }
    }
}
