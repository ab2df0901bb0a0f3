using Xunit;

namespace AirClick.Tests
{
    /// <summary>The button lookups ACMainForm.ProcessReports rests on for its press, hold and release rules.</summary>
    public class ButtonRuleTests
    {
        public ButtonRuleTests()
        {
            AirClickRun.UseProgramAssemblies();
        }

        [Fact]
        public void ReleaseButtonsOfOneKeyComeInAscendingHoldTimeApartFromItsHoldButtons()
        {
            var buttons = new ButtonCollection();
            Assert.True(buttons.Add(new Button(1, Plugin.back, 0, 1000, true, "Long release", true)));
            Assert.True(buttons.Add(new Button(2, Plugin.back, 0, 0, true, "Short release", true)));
            Assert.True(buttons.Add(new Button(3, Plugin.back, 0, 500, false, "Hold", true)));
            // A second button with ID 2 is refused even though its key differs, so IDs are unique
            // across the collection.
            Assert.False(buttons.Add(new Button(2, Plugin.play)));
            // ProcessReports walks the release buttons from the last down and fires the first whose
            // hold time was reached: the longest one reached.
            Assert.Equal(2, buttons.KeyUpCount(0, Plugin.back));
            // The release buttons come back ordered by hold time, not by the order they were
            // added: ID 2 (0 ms) comes before ID 1 (1000 ms).
            Assert.Equal(2, buttons.getKeyUp(0, Plugin.back, 0).ID);
            Assert.Equal(1, buttons.getKeyUp(0, Plugin.back, 1).ID);
            // The button whose fifth argument is false shows up only in the key-down lookups,
            // never among the release buttons.
            Assert.Equal(1, buttons.KeyDownCount(0, Plugin.back));
            Assert.Equal(3, buttons.getKeyDown(0, Plugin.back, 0).ID);
        }

        [Fact]
        public void ModifierAndKeysMatchExactly()
        {
            var buttons = new ButtonCollection();
            buttons.Add(new Button(6, Plugin.volup, Plugin.voldown, 0, false, "Menu", false));
            buttons.Add(new Button(7, Plugin.volup, 0, 0, false, "Volume Up", true));
            // Lookups take the modifier first and the key second, while Button's constructor takes
            // the key second and the modifier third.
            Assert.Equal(6, buttons.getKeyDown(Plugin.voldown, Plugin.volup, 0).ID);
            Assert.Equal(1, buttons.KeyDownCount(Plugin.voldown, Plugin.volup));
            Assert.Equal(7, buttons.getKeyDown(0, Plugin.volup, 0).ID);
            Assert.Equal(1, buttons.KeyDownCount(0, Plugin.volup));
            // An extra bit in either the keys or the modifier gives no match, so matching is exact
            // and not by subset.
            Assert.Equal(0, buttons.KeyDownCount(Plugin.voldown, Plugin.volup | Plugin.play));
            Assert.Equal(0, buttons.KeyDownCount(Plugin.voldown | Plugin.play, Plugin.volup));
        }
    }
}
