/*
 * Checks that start-up yields a frame whose manager is a KickstartJsManager and whose browser
 * scripts through the frame's bridge, and that a page call is answered.
 */
using PowerRegister;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void ProgramMakesTheFrameAndThePageIsAnswered()
        {
            Assert.IsType<daltaza.KickstartJsManager>(Daltaza.Frame.Manager);
            Assert.Equal("daltaza", TalranixJsBridge.AppNamespace);
            Assert.Same(Daltaza.Frame.Bridge, Daltaza.Frame.Browser.ObjectForScripting);
            Assert.Equal("\"leftToRight\"", Daltaza.Call("getTextOrientation"));
        }
    }
}
