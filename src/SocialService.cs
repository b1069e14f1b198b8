using System;
using System.Collections.Generic;

/// <summary>
/// The player's social channel (friends, teachers, students): tells its listeners about notifications
/// that came in (the teacher pages refetch their students on news).
/// </summary>
public static class SocialService
{
    public static event Action<List<Notification>> IncomingNotificationsEvent;

}
