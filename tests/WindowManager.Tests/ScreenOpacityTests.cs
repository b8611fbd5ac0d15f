/*
 * Checks that ScreenOpacity sets a curtain's opacity from the ScreenBrightness parameter of the
 * provider registered under WindowManager and follows later changes of it. Services hands out one
 * real ParameterServer as IParameterServerDN; the constructor registers the provider before each
 * test, and the curtain starts at -1 so an untouched value can be seen.
 */
using System;
using Lornevia.CommonAndInterfaces.Host;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Xunit;

namespace WindowManager.Tests
{
    public class ScreenOpacityTests
    {
        private class Curtain : IScreenOpacity
        {
            public double ScreenCurtainOpacity { get; set; }
        }

        private class Services : IServiceProvider
        {
            public ParameterServer Server = new ParameterServer();
            public object GetService(Type serviceType) { return serviceType == typeof(IParameterServerDN) ? Server : null; }
        }

        private readonly Services _services = new Services();
        /// <summary>
        /// -1 lies outside the opacities the tests expect, so it shows that ScreenOpacity wrote
        /// nothing.
        /// </summary>
        private readonly Curtain _curtain = new Curtain { ScreenCurtainOpacity = -1 };

        public ScreenOpacityTests()
        {
            // The window manager's provider holds ScreenBrightness as WindowProperties adds it.
            var provider = new ParameterProvider();
            provider.Add(new DoubleParameter().Initialize("ScreenBrightness", "Set the brightness of the total screen", 80.0, 0.0, 100.0, 100.0));
            _services.Server.Register("WindowManager", provider);
        }

        [Fact]
        public void TheCurtainFollowsTheWindowManagersScreenBrightness()
        {
            new ScreenOpacity(_services, _curtain);
            // The constructor applies the current brightness at once; the comparison allows for
            // floating rounding to ten decimal places.
            Assert.Equal(0.18, _curtain.ScreenCurtainOpacity, 10);

            int result;
            // Setting the value through the server by its path reaches the curtain with no call on
            // ScreenOpacity: 80 gave 0.18 and 60 gives 0.36, so each 20 points less brightness
            // adds 0.18 opacity.
            _services.Server.SetParameterNC_r("Local/WindowManager/ScreenBrightness", 60, out result);

            Assert.Equal(0.36, _curtain.ScreenCurtainOpacity, 10);
        }

        [Fact]
        public void AResetOfTheParameterLeavesTheCurtainAsItIs()
        {
            new ScreenOpacity(_services, _curtain);

            // Removing the provider changes the parameter, but the curtain keeps the last opacity
            // it was given.
            _services.Server.Unregister("WindowManager");

            Assert.Equal(0.18, _curtain.ScreenCurtainOpacity, 10);
        }

        [Fact]
        public void WithoutTheParameter_TheCurtainIsLeftAlone()
        {
            // A fresh server holds no WindowManager provider; ScreenOpacity then throws nothing
            // and leaves the curtain's -1.
            new ScreenOpacity(new Services(), _curtain);

            Assert.Equal(-1, _curtain.ScreenCurtainOpacity);
        }
    }
}
