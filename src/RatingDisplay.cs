/*
 * Closes the generic rating text display over IRateable so Unity can attach it.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RatingDisplay : RatingDisplay<IRateable>
{
}
