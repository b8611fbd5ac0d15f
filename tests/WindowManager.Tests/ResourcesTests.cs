/*
 * Checks the English texts of the window manager's dialog buttons and replay bar by reading its
 * compiled resources straight from the assembly's manifest.
 */
using System.Resources;
using Lornevia.ScreenManagement.WindowManager;
using Xunit;

namespace WindowManager.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void TheDialogButtonsAndTheReplayBarShowTheirTexts()
        {
            // Properties.Resources reads this manifest resource through a ResourceManager, which
            // looks at every assembly attribute and so needs WPF for ThemeInfo: the test reads the
            // same resource directly.
            var stream = typeof(RunControlWrapper).Assembly.GetManifestResourceStream("Lornevia.ScreenManagement.WindowManager.Properties.Resources.resources");
            // GetManifestResourceStream gives null when the name matches no resource, which
            // happens if the namespace or the resource file's place changes; this assertion makes
            // that the reported failure.
            Assert.NotNull(stream);
            using (var resources = new ResourceSet(stream))
            {
                Assert.Equal("OK", resources.GetString("OKButtonName"));
                Assert.Equal("Apply", resources.GetString("ApplyButtonName"));
                Assert.Equal("Cancel", resources.GetString("CancelButtonName"));
                Assert.Equal("No files", resources.GetString("NoReplayFile"));
                Assert.Equal("Single Step", resources.GetString("SingleStep"));
                Assert.Equal("Speed", resources.GetString("Speed"));
                Assert.Equal("Remaining Replay Time", resources.GetString("MaximumSpeed"));
                Assert.Equal("Total Replay Size", resources.GetString("TotalReplaySize"));
                // Assert.Equal compares exactly, so the trailing space is part of the expected
                // text.
                Assert.Equal("Replay File ", resources.GetString("ReplayFile"));
            }
        }
    }
}
