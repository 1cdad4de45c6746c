/*
 * Checks the boot sequence through the game's scripted driver: a key press leads from the
 * press-any-key screen to the disclaimer, and confirming the disclaimer leads to the main menu
 * with the disclaimer gone.
 */
using Xunit;

namespace MELLAFEN.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootShowsPressAnyKeyThenTheDisclaimerOnceThenTheMainMenu()
        {
            Game.Boot();
            Assert.Contains("[PressAnyKeyScreen]", Game.Screen());

            Game.Run("key Space", "frames 2");
            Assert.Contains("[DisclaimerScreen]", Game.Screen());

            Game.Run("click _okButton", "frames 2");
            string screen = Game.Screen();
            Assert.Contains("[MainMenuScreen]", screen);
            Assert.Contains("New game", screen);
            Assert.DoesNotContain("[DisclaimerScreen]", screen);
        }
    }
}
