/*
 * Captures console output while the two share calls run, restores the previous writer, and checks
 * that each call wrote its line in call order.
 */
using System;
using System.IO;
using Xunit;

public class WP8SharingTests
{
	[Fact]
	public void SharesTextAndLinkWithThePhoneTasksInOrder()
	{
		var output = new StringWriter();
		var previous = Console.Out;
		Console.SetOut(output);
		try
		{
			WP8Sharing.SharingMenu.ShareText("my score");
			WP8Sharing.SharingMenu.ShareLink("title", "http://quiz.example/", "message");
		}
		finally
		{
			// Restored in finally, so a throwing share call still leaves later console writes
			// uncaptured.
			Console.SetOut(previous);
		}
		Assert.Equal("Share status: my score" + Environment.NewLine + "Share link: title | http://quiz.example/ | message" + Environment.NewLine, output.ToString());
	}
}
