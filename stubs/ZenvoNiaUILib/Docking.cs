// Stand-in for the UI library's menu and docking types, only the members the program uses.
using System.Windows.Forms;

namespace ZenvoNiaUILib.Menus
{
    public class MenuCommand
    {
        public bool Checked { get; set; }
    }
}

namespace ZenvoNiaUILib.Docking
{
    /// <summary>
    /// A docked window: the control it shows and whether it has a caption bar and close button.
    /// </summary>
    public class Content
    {
        public bool CaptionBar { get; set; }
        public bool CloseButton { get; set; }
        public Control Control { get; set; }
    }
}
