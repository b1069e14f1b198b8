/*
 * Deactivates its object at Start according to the current instrument, the sheet flag and the
 * inspector flags.
 */
using UnityEngine;

public class MiniGameDisableItIf : MonoBehaviour
{
	public bool disableForPiano;
	public bool disableForKeyboard;
	public bool disableForGuitar;
	public bool disabelForFret;
	public bool disableForSheet;

	void Start()
	{
        // The first matching branch wins. The fret flag applies only outside sheet games, the
        // sheet flag only inside them, and the guitar or piano flag applies in any case.
        // Instruments other than Bass and Keyboard are never disabled.
        if (ProfileManager.CurrentInstrument == Instrument.Bass)
        {
            if (disabelForFret && !MiniGameMain.SheetMiniGame) {
                gameObject.SetActive(false);
            }
            else if (disableForSheet && MiniGameMain.SheetMiniGame) {
                gameObject.SetActive(false);
            }
            else if (disableForGuitar) {
                gameObject.SetActive(false);
            }
        }
        else if (ProfileManager.CurrentInstrument == Instrument.Keyboard)
        {
            if (disableForKeyboard && !MiniGameMain.SheetMiniGame) {
				gameObject.SetActive(false);
			}
			else if (disableForSheet && MiniGameMain.SheetMiniGame) {
				gameObject.SetActive(false);
			}
			else if (disableForPiano) {
				gameObject.SetActive(false);
			}
		}
	}
}
