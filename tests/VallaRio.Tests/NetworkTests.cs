using System.Linq;
using Xunit;

namespace VallaRio.Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ScanShowsEachDeviceWithItsIDAndVersion()
        {
            using (new Devices("5:5733:8.11", "9:8732:8.11"))
            using (var app = new AppSession())
            {
                app.Scan();

                Assert.Equal(new[] { "5 : 0\nv8.11", "9 : 0\nv8.11" }, app.Icons().Select(icon => icon.Text));
                Assert.Equal(new[] { 0, 6 }, app.Icons().Select(icon => icon.ImageIndex));
            }
        }
    }
}
