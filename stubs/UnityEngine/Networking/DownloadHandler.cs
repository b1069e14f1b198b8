// Stand-in for UnityEngine.Networking.DownloadHandler (the Unity engine's received body of a web request).
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        readonly UnityWebRequest owner;

        internal DownloadHandler(UnityWebRequest owner) { this.owner = owner; }

        public byte[] data { get { return owner.Body; } }

        public string text
        {
            get
            {
                byte[] body = owner.Body;
                return body == null ? null : Encoding.UTF8.GetString(body);
            }
        }
    }
}
