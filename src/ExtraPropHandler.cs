/*
 * Reacts to server notifications that carry ExtraPropData. Once Subscribe has run, each such
 * message may open the premium-purchased screen or an upgrade popup, and then reloads the profile.
 */
using Evaluation;
using System;
using UniRx;
using UnityEngine;

// This class handles cases where the server tells us to change something without the user doing anything.
public static class ExtraPropHandler
{
    static bool isSubscribed = false;
    public static void Subscribe()
    {
        // This guard makes repeated calls harmless; without it each call would add another
        // subscription, and each message would be handled several times.
        if (isSubscribed)
            return;
        
        ServerConnection.IncomingNotifications.OfType<MessageType, ServerMessage<ExtraPropData>>().Subscribe(HandleExtraProp);
        isSubscribed = true;
    }
    
    static void HandleExtraProp(ServerMessage<ExtraPropData> message)
    {
        if (message.Data.Type == "subscribed")
        {
            PremiumPurchasedMenu.Show();
        }
        else if (message.Data.Type == "upgraded")
        {
            GenericChoicePopup.Show(string.Empty, "Plan upgraded successfully!", new string[]{"OK"}, (choice) =>
            {
                TopMenuPage<SyllabusMenuPage>.Show();
            });
        }
        // This runs for every ExtraPropData message, including types that match neither branch.
        SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();
    }
}
