/*
 * Sends a score message to SharingMenu.ShareText, then a title, link and message to
 * SharingMenu.ShareLink.
 */
using WP8Sharing;

namespace WP8Sharing.Example
{
    public static class Program
    {
        public static void Main()
        {
            SharingMenu.ShareText("I scored 120 points in the football quiz!");
            SharingMenu.ShareLink("Football quiz", "http://quiz.example/app", "Come and play with me");
        }
    }
}
