// Stand-in for the YouTube video player plug-in (YoutubeVideo): no video service is reached and nothing is shown.
// RequestVideo names the stream by video id and quality on the local host; the full-screen movie and the screen
// rotations each take one frame and write a log line.
using System;
using System.Collections;

public static class YoutubeVideo
{
	public enum Quality { Low, High }

	public static string RequestVideo(string videoId, Quality quality)
	{
		return "http://127.0.0.1/youtube/" + Uri.EscapeDataString(videoId) + "?quality=" + quality.ToString().ToLower();
	}

	public static IEnumerator RotateToLandscape()
	{
		Console.WriteLine("[YoutubeVideo] screen to landscape");
		yield return null;
	}

	public static IEnumerator RotateToPortrait()
	{
		Console.WriteLine("[YoutubeVideo] screen to portrait");
		yield return null;
	}

	public static IEnumerator PlayFullScreenMovie(string url)
	{
		Console.WriteLine("[YoutubeVideo] play " + url);
		yield return null;
	}
}
