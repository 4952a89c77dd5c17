/*
 * Checks that Globals.InitializeFonts fills all four shared fonts with the Roboto Condensed family
 * at sizes 48, 36, 20 and 9, with the smallest one bold.
 */
using System.Linq;
using InstallNotice;
using Xunit;

namespace Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void InitializeFontsSetsTheFourFontsFromTheResource()
        {
            Globals.InitializeFonts();
            var fonts = new[] { Globals.rb48, Globals.rb36, Globals.rb20, Globals.rb9 };
            Assert.All(fonts, f => Assert.Equal("Roboto Condensed", f.FontFamily.Name));
            Assert.Equal(new[] { 48f, 36f, 20f, 9f }, fonts.Select(f => f.Size));
            Assert.True(Globals.rb9.Bold);
        }
    }
}
