/*
 * Runs a five-line Commands.txt with no device folder made. It checks that the comment after ';'
 * is cut away and that COMPLETE ends the run early with success and the button showing Exit.
 */
using Xunit;

namespace OSLoader.Tests
{
    public class FrmMainTests
    {
        [Fact]
        public void RunsCommandsTxtToTheEnd()
        {
            Harness.NewDevice(false);
            var clsRun = Harness.RunScript("APP_TITLE, Loader\r\nNOP\r\nLOG_MESSAGE, Hello ; a comment\r\nCOMPLETE\r\nLOG_MESSAGE, not reached\r\n");

            // The title takes APP_TITLE's text followed by a version and build suffix.
            Assert.StartsWith("Loader - v1.00 build", clsRun.Title);
            // Log is a list, so "Hello" must be a whole message: the trimmed text before ';'.
            Assert.Contains("Hello", clsRun.Log);
            Assert.DoesNotContain("not reached", clsRun.Log);
            Assert.Contains("All commands executed successfully.", clsRun.Log);
            Assert.Equal("Exit", clsRun.ButtonText);
        }
    }
}
