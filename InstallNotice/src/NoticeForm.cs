/*
 * Shows a fixed-size dialog that cannot be maximized, telling the user that software is being
 * installed. It builds the dialog from four labels stacked top to bottom, using fonts from Globals
 * that shrink with each label.
 */
using System.Drawing;
using System.Windows.Forms;

namespace InstallNotice
{
    public class NoticeForm : Form
    {
        /// <summary>
        /// This is the Y offset for the next label. AddLabel advances it by each label's height, so
        /// the labels stack without gaps at 10, 90, 150 and 190, ending at 210 inside the 220-high
        /// client area.
        /// </summary>
        private int top = 10;

        public NoticeForm()
        {
            Text = "Install Notice";
            ClientSize = new Size(600, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            AddLabel(Globals.rb48, "Installing", 80);
            AddLabel(Globals.rb36, "Please wait", 60);
            AddLabel(Globals.rb20, "Software is being installed on this computer.", 40);
            AddLabel(Globals.rb9, "Do not turn off the computer.", 20);
        }

        private void AddLabel(Font font, string text, int height)
        {
            Controls.Add(new Label { Font = font, Text = text, Location = new Point(20, top), Size = new Size(560, height) });
            top += height;
        }
    }
}
