/*
 * Checks that the main window starts with its version in the title and that no dialog appears at
 * startup.
 */
using System.Windows.Forms;
using Xunit;

namespace VallaRio.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensWithVersionTitle()
        {
            using (var app = new AppSession())
            {
                Assert.Equal("VallaRio (v4.4.7.0)", app.Get(() => app.Form.Text));
                Assert.Empty(app.Dialogs);
            }
        }
    }
}
