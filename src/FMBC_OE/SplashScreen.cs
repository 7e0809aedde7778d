using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FMBC_OE
{
    /// <summary>
    /// The window CSFMWrapper.DoSplash shows for ten seconds at init while the plug-in is not
    /// live: the product's name and version and, for an unregistered copy, that it is not
    /// registered, with the licence certificate's date. DoSplash only calls Refresh, with no
    /// message loop, so the form paints its text itself rather than through child controls.
    /// </summary>
    public class SplashScreen : Form
    {
        private string productText = "";
        private string statusText = "";
        private readonly Font productFont = new Font(FontFamily.GenericSansSerif, 13f, FontStyle.Bold);
        private readonly Font statusFont = new Font(FontFamily.GenericSansSerif, 9.5f);

        public SplashScreen()
        {
            Text = CSFMWrapper.Do_GetString((int)fmxtStrs.kFMXT_NameStr, false);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(440, 130);
            BackColor = Color.White;
        }

        public void SetSplashStrings(DateTime certDate, bool demoMode)
        {
            // The name and version are CSFMWrapper's own, the ones PCQO_Version answers with.
            productText = (string)typeof(CSFMWrapper)
                .GetField("kVersionStringLong", BindingFlags.NonPublic | BindingFlags.Static)
                .GetValue(null);
            if (demoMode)
            {
                // With no certificate file its date is the file system's "no date" (1601 or earlier).
                string date = certDate.Year > 1601 ? certDate.ToShortDateString() : "none";
                statusText = "This copy of the plug-in is not registered. Register it with"
                    + " PCQO_Register to use its functions.\nCertificate date: " + date;
            }
            else
                statusText = "";
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(productText, productFont, Brushes.Black, new RectangleF(16, 20, 408, 30));
            e.Graphics.DrawString(statusText, statusFont, Brushes.Black, new RectangleF(16, 60, 408, 60));
        }
    }
}
