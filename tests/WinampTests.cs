using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

public class WinampTests : IDisposable
{
	readonly Player player = new Player();

	public WinampTests()
	{
		Sandbox.Reset("\"{0}\" \"%1\"");
		player.LoadPlugin();
	}

	public void Dispose()
	{
		player.Quit();
		player.Dispose();
	}

	[Fact]
	public void AfterQuitThePluginSeesNoMessages()
	{
		player.Play("http://radio.example/a.pls");
		Assert.Equal(new string[] { "/MINIMIZE \"http://radio.example/a.pls\"" }, Sandbox.Started(1));
		Assert.Empty(player.files);

		// After Quit the plug-in no longer keeps the message, so the next URL reaches files and
		// the log still holds just the one earlier start.
		player.Quit();
		player.Play("http://radio.example/b.pls");
		Assert.Equal(new string[] { "http://radio.example/b.pls" }, player.files);
		Assert.Single(Sandbox.Started(0));
	}

	[Theory]
	[InlineData("http://radio.example/tunein.pls?id=1", true)]
	[InlineData("/music/list.M3U", true)]
	[InlineData("/music/song.mp3", false)]
	[InlineData("http://radio.example:8000/live", false)]
	public void PlaylistsGoToRadioRipperAndTheRestToWinamp(string value, bool kept)
	{
		player.Play(value);
		// A kept playlist means one start and an empty list; anything else, including a URL with a
		// port but no playlist extension, means the reverse.
		Assert.Equal(kept ? new string[] { } : new string[] { value }, player.files);
		Assert.Equal(kept ? new string[] { "/MINIMIZE \"" + value + "\"" } : new string[] { }, Sandbox.Started(kept ? 1 : 0));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void WithoutDetectionEverythingGoesToWinamp(bool disabled)
	{
		// true registers a command but disables detection; false registers no command at all.
		Sandbox.Reset(disabled ? "\"{0}\" \"%1\"" : null);
		if (disabled)
		{
			Sandbox.Write(Registry.CurrentUser, @"Software\RadioRipper", "DisableAutodetect", 1);
		}
		player.Play("http://radio.example/a.pls");
		Assert.Equal(new string[] { "http://radio.example/a.pls" }, player.files);
		Assert.Empty(Sandbox.Started(0));
	}

	[Fact]
	public void StartPlayHandsTheStreamsToRadioRipperOnce()
	{
		player.Play("http://radio.example:8000/live");
		player.Play("/music/song.mp3");
		player.StartPlay();
		string started = Sandbox.Started(1)[0];
		Assert.StartsWith("/MINIMIZE \"" + Path.GetTempPath(), started);
		// "/MINIMIZE " is 10 characters, so Substring(11, Length - 12) also drops both quotes and
		// leaves the M3U path. The file holds only the http stream, titled from its file name.
		Assert.Equal(new string[] { "#EXTM3U", "#EXTINF:-1,live", "http://radio.example:8000/live" }, File.ReadAllLines(started.Substring(11, started.Length - 12)));

		// a start with no change in between, then a playlist that shows the starts so far
		player.StartPlay();
		player.Play("x.pls");
		Assert.Equal(new string[] { started, "/MINIMIZE \"x.pls\"" }, Sandbox.Started(2));
	}

	[Fact]
	public void APlaylistWithoutStreamsStartsNothing()
	{
		player.Play("/music/song.mp3");
		player.StartPlay();
		// x.pls is a marker: Started waits for its line, so having no earlier line shows that
		// StartPlay with no streams started nothing.
		player.Play("x.pls");
		Assert.Equal(new string[] { "/MINIMIZE \"x.pls\"" }, Sandbox.Started(1));
	}
}
