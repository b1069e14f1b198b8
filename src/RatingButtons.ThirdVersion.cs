/*
 * Closes the generic star row over IRateable so Unity can attach it as a component.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

public class RatingButtons : RatingButtons<IRateable>
{
}
