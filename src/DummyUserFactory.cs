/*
 * Builds a Profile from a fixed dictionary of user fields, with a "dummy" entry set to true.
 */
using System.Collections.Generic;

public class DummyUserFactory
{
    public static Profile CreateDummyUserData()
    {
        // Values mix types: notPublic holds the string "false", while dummy holds a real boolean.
        var userData = new Dictionary<string, object>
        {
            {"_id", "id0123"},
            {"email", "tester@test.example"},
            {"username", "tester"},
            {"first_name", "John"},
            {"last_name", "Doe"},
            {"currentSyllabus", "guitar"},
            {"last_used_instrument", "guitar"},
            {"category","rhythm & lead"},
            {"notPublic","false"},
            {"dummy",true},
            {"signup_time", "2017-06-29T07:47:12Z"}
        };
        
        return new Profile(userData);
    
    }
}
