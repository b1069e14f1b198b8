// Stands in for ZenFulcrum's embedded browser component (ZenFulcrum.EmbeddedBrowser.Browser), whose parts
// that are missing from src/ZenFulcrum are outside code; plain stand-in, not rebuilt:
// nothing is shown. The game only holds references to it.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
    }
}
