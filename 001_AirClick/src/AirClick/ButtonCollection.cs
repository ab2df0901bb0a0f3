using System.Collections.Generic;
using System.Linq;

namespace AirClick
{
    /// <summary>
    /// A plugin's buttons, looked up by the modifier and key bytes of a report.
    /// Matches come in ascending hold Time.
    /// </summary>
    internal class ButtonCollection
    {
        private List<Button> Buttons = new List<Button>();

        /// <summary>Adds a button; false if a button with the same ID is already there.</summary>
        public bool Add(Button aButton)
        {
            foreach (Button b in Buttons)
                if (b.ID == aButton.ID) return false;
            Buttons.Add(aButton);
            return true;
        }

        public int KeyDownCount(byte modifier, byte keys)
        {
            return Matching(modifier, keys, false).Count;
        }
        public Button getKeyDown(byte modifier, byte keys, int index)
        {
            return Matching(modifier, keys, false)[index];
        }
        public int KeyUpCount(byte modifier, byte keys)
        {
            return Matching(modifier, keys, true).Count;
        }
        public Button getKeyUp(byte modifier, byte keys, int index)
        {
            return Matching(modifier, keys, true)[index];
        }

        private List<Button> Matching(byte modifier, byte keys, bool onRelease)
        {
            // OrderBy is stable: buttons of equal Time keep the order they were added in.
            return Buttons.Where(b => b.Modifier == modifier && b.Key == keys && b.OnRelease == onRelease)
                .OrderBy(b => b.Time).ToList();
        }
    }
}
