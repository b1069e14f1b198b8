/*
 * Combines QBSTGRe, ZJGGeOe and practice mode state, and adds pause toggling for song playback.
 */
using UniRx;



public interface ISongPlaybackController : QBSTGRe, ZJGGeOe, IPracticeModeState
{
	void TogglePause();
}
