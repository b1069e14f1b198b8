// Stands in for the UniWebView plugin's UniWebViewMessage; plain stand-in: a message a page sent
// (none are ever sent here).
using System.Collections.Generic;

public struct UniWebViewMessage
{
    public string rawMessage;
    public string scheme;
    public string path;
    public Dictionary<string, string> args;
}
