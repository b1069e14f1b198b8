/*
 * Holds a list of usernames in one wrapper object.
 */
using System.Collections.Generic;

public class UsernameList
{
    public List<string> Usernames { get; set; }
}
