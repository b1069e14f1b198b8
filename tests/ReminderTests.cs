/*
 * Checks that a reminder time goes through the settings and comes back as the same instant in UTC,
 * and that a key never written reads as DateTime.MinValue.
 */
using System;
using Xunit;

// The reminder times the notification scheduler keeps in the settings.
public class ReminderTests
{
    [Fact]
    public void ReminderTimeIsKeptAsUtcAndMissingOneIsMinValue()
    {
        // The GUID suffix keeps the key unwritten by earlier runs.
        string key = "Finish3Reminder_" + Guid.NewGuid().ToString("N");
        Assert.Equal(DateTime.MinValue, AppSettings.GetDateTime(key));

        var local = new DateTime(2026, 3, 1, 9, 30, 15, DateTimeKind.Local);
        AppSettings.SetDateTime(key, local);

        DateTime read = AppSettings.GetDateTime(key);
        Assert.Equal(DateTimeKind.Utc, read.Kind);
        Assert.Equal(local.ToUniversalTime(), read);
    }
}
