// Stand-in for the Windows Phone SDK's share tasks (Microsoft.Phone.Tasks): the phone is not here,
// so Show prints what the phone's share sheet would be given.
using System;

namespace Microsoft.Phone.Tasks
{
	public sealed class ShareStatusTask
	{
		public string Status { get; set; }

		public void Show()
		{
			Console.WriteLine("Share status: " + Status);
		}
	}

	public sealed class ShareLinkTask
	{
		public string Title { get; set; }
		public Uri LinkUri { get; set; }
		public string Message { get; set; }

		public void Show()
		{
			Console.WriteLine("Share link: " + Title + " | " + LinkUri + " | " + Message);
		}
	}
}
