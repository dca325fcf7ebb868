// Stand-in for the DevExpress controls library, which no registry here serves: it keeps what it
// is given and draws nothing.
namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static void EnableFormSkins()
        {
        }
    }
}

namespace DevExpress.Utils
{
    public enum ToolTipType
    {
        Default,
        Standard,
        SuperTip
    }

    public class ToolTipController
    {
        private static readonly ToolTipController defaultController = new ToolTipController();

        public static ToolTipController DefaultController
        {
            get { return defaultController; }
        }

        public ToolTipType ToolTipType { get; set; }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        private static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel();

        public static UserLookAndFeel Default
        {
            get { return defaultLookAndFeel; }
        }

        public string SkinName { get; set; }
    }
}
