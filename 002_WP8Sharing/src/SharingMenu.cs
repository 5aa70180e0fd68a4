/*
 * Opens the phone's built-in share screens, one posting plain status text and one posting a link
 * with a title and message, each through a launcher task shown at once.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using System.Runtime.Serialization.Json;

namespace WP8Sharing
{
    public static class SharingMenu
    {
        public static void ShareText(string text)
        {
            new ShareStatusTask { Status = text }.Show();
        }

        public static void ShareLink(string title, string link, string message)
        {
            // The link must be an absolute URI; a relative or malformed string makes the Uri
            // constructor throw before the share screen opens.
            new ShareLinkTask { Title = title, LinkUri = new System.Uri(link, System.UriKind.Absolute), Message = message }.Show();
        }
    }
}
