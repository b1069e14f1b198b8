/*
 * Shows one home shortcut's label and icon and binds its button to HomeMenuPage's shared gate; a
 * tap opens the deep link, logs an analytics event and holds the gate for one second.
 */
using System;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;

#pragma warning disable 1591
public class HomeSmartLinkView : UnityEngine.MonoBehaviour
{
    public Text Label;

    public Image IconImage;

    public Button Button;

    private HomeSmartLinkModel model;

    public void Initialize(HomeSmartLinkModel linkModel, UnityEngine.Sprite icon)
    {
        model = linkModel;
        Label.text = model.Label;
        IconImage.sprite = icon;

        Button.BindToOnClick(HomeMenuPage.SharedCommandCanExecute, _ =>
        {
            XdUHcZA.Open(linkModel.DeepLink, DeepLinkSource.None);
            // Newlines become spaces, so "Discover songs\nfor your level" is logged on one line.
            Analytics.TrackEvent(linkModel.Label.Replace("\n", " "), new Dictionary<string, string>{ { "Source", "Home Screen Suggestions" } }, true, true);
            return Observable.Timer(TimeSpan.FromSeconds(1)).AsUnitObservable();
        });
    }
}
