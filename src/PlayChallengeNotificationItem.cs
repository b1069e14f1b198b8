/*
 * Challenge row that also shows an icon for the challenge's instrument.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayChallengeNotificationItem : ChallengeNotificationItem<ChallengeData>
{
    public Image InstrumentIcon;
    public Sprite[] Icons;

    protected override void Populate()
    {
        base.Populate();

        if (Notification.Data.Instrument != Instrument.None)
        {
            // Icons are indexed by the enum value minus one, so value 1 uses Icons[0]; None hides
            // the icon instead.
            InstrumentIcon.sprite = Icons[(int)Notification.Data.Instrument - 1];
        }
        else
        {
            InstrumentIcon.gameObject.SetActive(false);
        }
    }
}
