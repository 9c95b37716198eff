using Bunit;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class LoginTests
    {
        [Fact]
        public void J2_DemoLoginOpensTheMainPanelWithTheDemoAgenda()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();

            Assert.Contains("Fiktivní agenda s.r.o.", cut.Markup);
            Assert.Contains("Adresář firem", cut.Markup);
            Assert.True(File.Exists(BaseApplication.AgendaDBFileName));
        }
    }
}
