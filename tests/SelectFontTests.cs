/*
 * Checks the font chooser under Mono. It points MONO_REGISTRY_PATH at a registry folder in the
 * current directory and runs fonts.sh from beside the tests before building Form1. The dialog is
 * then expected to list one entry per .ttf file under /usr/share/fonts, preview the chosen font,
 * and return its path in the Fonts folder, which Form1 shows in its status label. The preview is
 * detected from screen pixels by DrawnOn.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NewDiagTool.Tests
{
    public class SelectFontTests
    {
        /// <summary>
        /// Reads the panel from the screen, not from the control, so another window over it would
        /// change the result. A pixel counts when blue beats both red and green by more than 60:
        /// (0,0,255) counts, and gray (128,128,128) does not.
        /// </summary>
        static bool DrawnOn(Control panel)
        {
            using (Bitmap shot = new Bitmap(panel.Width, panel.Height))
            {
                using (Graphics g = Graphics.FromImage(shot))
                {
                    g.CopyFromScreen(panel.PointToScreen(Point.Empty), Point.Empty, panel.Size);
                }
                for (int x = 0; x < shot.Width; x++)
                {
                    for (int y = 0; y < shot.Height; y++)
                    {
                        Color pixel = shot.GetPixel(x, y);
                        if (pixel.B > pixel.R + 60 && pixel.B > pixel.G + 60)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        [Fact]
        public void Select_Font_lists_the_TrueType_fonts_previews_one_and_returns_its_file()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Environment.CurrentDirectory, "registry"));
            Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts.sh") + "\"") { UseShellExecute = false }).WaitForExit();
            int fonts = Directory.GetFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).Length;
            using (Form1 form = new Form1())
            {
                form.Show();
                int listed = 0;
                string selected = null;
                bool drawn = false;
                // The handler stores what it sees in locals. The asserts run after the button
                // click, outside the dialog.
                Ui.WhenShown(f => f is SelectFont, dialog =>
                {
                    ListView list = Ui.Find<ListView>(dialog, "FontListView");
                    listed = list.Items.Count;
                    // The dialog is drawn once before the preview, which its first paint would clear.
                    Stopwatch shown = Stopwatch.StartNew();
                    Ui.Wait(() => shown.ElapsedMilliseconds > 500);
                    list.Items.Cast<ListViewItem>().First(item => item.Text == "DEJAVUSANS.TTF").Selected = true;
                    selected = ((SelectFont)dialog).fileName;
                    drawn = Ui.Wait(() => DrawnOn(Ui.Find<Panel>(dialog, "FontViewPanel")));
                    // Calls the double-click handler directly, and the status label is then
                    // expected to show the selected path.
                    Ui.Call(dialog, "FontListView_DoubleClick", null, EventArgs.Empty);
                });
                form.ButtonSelectFont.PerformClick();
                Assert.Equal(fonts, listed);
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "DEJAVUSANS.TTF"), selected);
                Assert.True(drawn);
                Assert.Equal(selected, form.LabelStatus.Text);
            }
        }
    }
}
