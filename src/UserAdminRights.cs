/*
 * Requests the current user's admin rights from the server as soon as it is constructed, and keeps
 * them for HasAdminRight queries. The request is asynchronous, so every query returns false until
 * the callback runs. Each response, whether it succeeds or fails, replaces the whole list and then
 * raises UserRightsChanged so that listeners re-read their rights. Strings that do not name an
 * AdminRight are dropped.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Server requested user rights, used by developer utilities to hide more powerful clientside developer menu 
/// features for internal and developer users based on user admin rights.
/// </summary>
public class UserAdminRights
{
    public enum AdminRight
    {
        AdminRoot,
        AdminPrivaren,
        AdminLogin,
        AdminBuilds,
        AdminMusicContent,
        AdminUserSearch,
        AdminEditProfile,
        AdminDeleteProfile,
        AdminRefund,
        AdminPayment,
        AdminPremiumDays,
        AdminTeachers,
        AdminMobileSubscriptions,
        AdminQueryTool,
        AdminAnnouncements,
    };

    public event Action UserRightsChanged;

    private List<AdminRight> currentAdminRights = new List<AdminRight>();

    public UserAdminRights()
    {
        var request = new ApiRequest("/profile/dev/rights", HTTPMethods.Get, null, true);

        request.Execute<UserAdminRightsResponse>(response =>
        {
            // Clearing first means a failed response or a null list leaves the user with no
            // rights.
            currentAdminRights.Clear();

            if (response.IsSuccess && response.Data.Rights != null)
            {
                foreach (var right in response.Data.Rights)
                {
                    var parsedRight = ParseAdminRight(right);
                    if (parsedRight.HasValue)
                    {
                        currentAdminRights.Add(parsedRight.Value);
                    }
                }
            }

            // With no subscribers the event is null, so this check avoids calling it.
            if (UserRightsChanged != null)
            {
                UserRightsChanged();
            }
        });
    }

    public bool HasAdminRight(AdminRight rightToCheck)
    {
        return currentAdminRights.Contains(rightToCheck);
    }

    private static AdminRight? ParseAdminRight(string rightAsString)
    {
        if (string.IsNullOrEmpty(rightAsString))
        {
            return null;
        }

        // Removing underscores and parsing without case lets "admin_user_search" match
        // AdminUserSearch.
        rightAsString = rightAsString.Replace("_", string.Empty);
        try
        {
            // A name that matches no member throws ArgumentException, which is turned into null
            // below, so the right is skipped.
            return (AdminRight)Enum.Parse(typeof(AdminRight), rightAsString, true);
        }
        catch (ArgumentException)
        {
            // This happens when the enum can't be parsed from the string.
            return null;            
        }
    }

    /// <summary>
    /// Holds the response body. Rights is a list of right names as strings.
    /// </summary>
    private class UserAdminRightsResponse
    {
        public List<string> Rights { get; set; }
    }
}
