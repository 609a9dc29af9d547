// Stand-in for DevExpress.LookAndFeel.DefaultLookAndFeel: the stand-in controls draw with the system
// colours, so the skin settings are kept and change nothing.
using System.ComponentModel;

namespace DevExpress.LookAndFeel {

    public class UserLookAndFeel {
        public bool UseWindowsXPTheme { get; set; }
    }

    public class DefaultLookAndFeel : Component {
        public DefaultLookAndFeel() { LookAndFeel = new UserLookAndFeel(); }
        public DefaultLookAndFeel(IContainer container) : this() { container.Add(this); }
        public UserLookAndFeel LookAndFeel { get; private set; }
    }
}
