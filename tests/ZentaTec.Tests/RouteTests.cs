/*
 * Checks that SensorWebRoutes.ResolveUrl maps each page to its file on the given address, and that
 * WebPanelForm rejects a blank address.
 */
using System;
using Xunit;

namespace ZentaTec.Tests
{
    public class RouteTests
    {
        [Fact]
        public void EachPageResolvesToItsFileOnTheAddressAsGiven()
        {
            Assert.Equal("http://10.0.0.5:8080/Info.html", SensorWebRoutes.ResolveUrl("10.0.0.5:8080", SensorWebPage.SensorInfo));
            Assert.Equal("http://h/Network.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Network));
            Assert.Equal("http://h/Configuration.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Configuration));
            Assert.Equal("http://h/Recordings.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Recordings));
            // Page and file names differ for some pages: Actions maps to Factory.html, Sensor to
            // LiveData.html and SensorInfo to Info.html.
            Assert.Equal("http://h/Factory.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Actions));
            Assert.Equal("http://h/LiveData.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Sensor));
            Assert.Equal("http://h/Logs.html", SensorWebRoutes.ResolveUrl("h", SensorWebPage.Logs));
            // A value outside the enum falls back to index.html.
            Assert.Equal("http://h/index.html", SensorWebRoutes.ResolveUrl("h", (SensorWebPage)99));
        }

        [Fact]
        public void BlankAddressIsRejected()
        {
            // WebPanelForm is a form, so it is built on the shared UI thread like every other
            // control.
            PanelTests.OnUiThread(() =>
            {
                Assert.Throws<ArgumentNullException>(() => new WebPanelForm("", SensorWebPage.Network));
                // An address of only whitespace counts as blank, too.
                Assert.Throws<ArgumentNullException>(() => new WebPanelForm(" \t", SensorWebPage.Network));
            });
        }
    }
}
