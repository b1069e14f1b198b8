/*
 * On Start, points the video player at startup_video.mp4 in the streaming assets folder and plays
 * it.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class StartupVideoLocator : MonoBehaviour
{
	private const string StartupVideoFileName = "startup_video.mp4";
	public VideoPlayer VideoPlayer;

	void Start()
	{
		VideoPlayer.url = Path.Combine(Application.streamingAssetsPath, StartupVideoFileName);
		VideoPlayer.Play();
	}
}
