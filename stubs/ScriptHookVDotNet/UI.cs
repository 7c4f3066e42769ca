// Stand-in for the game's screen: notifications, subtitles and drawn texts are kept for the host to show.
using System.Collections.Generic;
using System.Drawing;

namespace GTA
{
    public static class UI
    {
        public static readonly List<string> Notifications = new List<string>();
        public static readonly List<string> Subtitles = new List<string>();
        // What was drawn in the current frame; emptied when a frame starts.
        public static readonly List<string> Texts = new List<string>();

        public static void Notify(string message)
        {
            Notifications.Add(message);
        }

        public static void ShowSubtitle(string message, int duration)
        {
            Subtitles.Add(message);
        }
    }

    public class UIText
    {
        private readonly string CAPTION;

        public UIText(string caption, Point position, float scale, Color color, Font font, bool centered, bool shadow, bool outline)
        {
            CAPTION = caption;
        }

        public void Draw()
        {
            UI.Texts.Add(CAPTION);
        }
    }
}
