/*
 * Holds one button's settings: an ID, a key code and a modifier code each kept within 0 to 31, a
 * time, a release flag, a name and a menu flag. Every constructor except the parameterless one
 * chains to the seven-argument constructor. That constructor fills in zero, false, null and true
 * for any value left out.
 */
using Settings;

namespace AirClick
{
    public class Button
    {
        public int ID;
        private byte myKey;
        private byte myModifier;
        public uint Time;
        public bool OnRelease;
        public string Name;
        /// <summary>
        /// A value above 31 is dropped without error and the old value stays. For example, setting
        /// 40 on a new Button leaves Key at 0.
        /// </summary>
        public byte Key
        {
            get { return myKey; }
            set { if (value <= 31) myKey = value; }
        }
        public byte Modifier
        {
            get { return myModifier; }
            set { if (value <= 31) myModifier = value; }
        }
        public bool ShowInMenu = true;

        public Button()
        { }
        /// <summary>
        /// Key and Modifier are assigned through their properties, so the 0 to 31 check also
        /// applies to constructor arguments.
        /// </summary>
        public Button(int ID, byte Key, byte Modifier, uint Time, bool OnRelease, string Name, bool ShowInMenu)
        {
            this.ID = ID;
            this.Key = Key;
            this.Modifier = Modifier;
            this.Time = Time;
            this.OnRelease = OnRelease;
            this.Name = Name;
            this.ShowInMenu = ShowInMenu;
        }
        public Button(int ID)
            : this(ID, 0, 0, 0, false, null, true)
        { }
        public Button(int ID, byte Key)
            : this(ID, Key, 0, 0, false, null, true)
        { }
        public Button(int ID, byte Key, uint Time)
            : this(ID, Key, 0, Time, false, null, true)
        { }
        public Button(int ID, byte Key, bool OnRelease)
            : this(ID, Key, 0, 0, OnRelease, null, true)
        { }
        public Button(int ID, byte Key, string Name)
            : this(ID, Key, 0, 0, false, Name, true)
        { }
        public Button(int ID, byte Key, uint Time, string Name)
            : this(ID, Key, 0, Time, false, Name, true)
        { }
        public Button(int ID, byte Key, bool OnRelease, string Name)
            : this(ID, Key, 0, 0, OnRelease, Name, true)
        { }
        /// <summary>
        /// This overload takes OnRelease before Time, the reverse of the full constructor's order.
        /// </summary>
        public Button(int ID, byte Key, bool OnRelease, uint Time, string Name)
            : this(ID, Key, 0, Time, OnRelease, Name, true)
        { }
        public Button(int ID, byte Key, byte Modifier, uint Time, bool OnRelease, string Name)
            : this(ID, Key, Modifier, Time, OnRelease, Name, true)
        { }
    }
}
