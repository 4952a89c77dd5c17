/*
 * Loads an embedded font from the resources into a private GDI+ font collection and the GDI font
 * table, then builds four shared fonts from its first family. InitializeFonts must run before any
 * rb field is read, since they stay null until then.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace InstallNotice
{
    public static class Globals
    {
        public static Font rb48;
        public static Font rb36;
        public static Font rb20;
        public static Font rb9;

        private static PrivateFontCollection fonts = new PrivateFontCollection();

        [DllImport("gdi32.dll")]
        private static extern IntPtr AddFontMemResourceEx(IntPtr pbFont, uint cbFont, IntPtr pdv,
            [In] ref uint pcFonts);

        public static void InitializeFonts()
        {
            var fontData = Properties.Resources.RobotoCondensed_VariableFont_wght;
            IntPtr pointerFont = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, pointerFont, fontData.Length);
            // Receives the number of fonts GDI added; it is not read afterwards.
            uint dummy = 0;
            fonts.AddMemoryFont(pointerFont, fontData.Length);
            // Also registers the same memory block with GDI for this process.
            AddFontMemResourceEx(pointerFont, (uint)fontData.Length, IntPtr.Zero, ref dummy);
            // The collection reads the block for as long as the fonts are used, so it is freed at exit.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Marshal.FreeCoTaskMem(pointerFont);

            // Every size uses Families[0], so the resource must hold at least one family.
            rb48 = new Font(fonts.Families[0], 48f);
            rb36 = new Font(fonts.Families[0], 36f);
            rb20 = new Font(fonts.Families[0], 20f);
            // Only this small size is bold.
            rb9 = new Font(fonts.Families[0], 9f, FontStyle.Bold);
        }
    }
}
