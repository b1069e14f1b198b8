/*
 * Six HTTP verbs stored as a byte, numbered from Get as 0 to Patch as 5.
 */
namespace Privaren.Networking
{
    public enum HTTPMethod : byte
    {
        Get, Head, Post, Put, Delete, Patch
    }
}
