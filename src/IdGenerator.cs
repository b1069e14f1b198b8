/*
 * Creates a random GUID as 32 hex digits without hyphens, using the "N" format.
 */
using System;

public class IdGenerator
{
    public static string NewId()
    {
        return Guid.NewGuid().ToString("N");
    }
}
