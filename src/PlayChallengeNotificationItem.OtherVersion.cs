/*
 * Challenge notification row that also shows the challenge's instrument icon, hiding it for None
 * and Voice.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Assertions;

public class PlayChallengeNotificationItem : ChallengeNotificationItem<P31LocalNotificationTypes.PlayChallengeNotification> {

    public Image InstrumentIcon;
    public Sprite[] Icons;

    protected override void Populate() {
        base.Populate();

        // no icon for voice
        if (Notification.Data.Instrument != Instrument.None && Notification.Data.Instrument != Instrument.Voice) {
            // Icons is indexed by the instrument's numeric value minus one, so value 1 uses
            // Icons[0].
            InstrumentIcon.sprite = Icons[((int)Notification.Data.Instrument) - 1];
        } else {
            InstrumentIcon.gameObject.SetActive(false);
        }
    }
}
