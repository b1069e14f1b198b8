// Stand-in for the Android plugin com.privaren.adyenwrapper.AdyenWrapper (the game's bridge to Adyen's client-side card
// encryption), which the game's Adyen component makes and calls through AndroidJavaObject. It takes no payment and holds
// no key: encryptCardInfo turns the card's fields into an opaque token (a SHA-256 digest, so no card data leaves the
// device readable) and, like the plugin, answers on the next frame by a message to the GameObject it was made for
// (OnEncryptionSucceeded with the token). Whether the purchase is paid is the server's answer.
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace AdyenAndroid
{
    public class AdyenWrapper
    {
        public const string JavaClass = "com.privaren.adyenwrapper.AdyenWrapper";

        readonly string receiver;

        /// <summary>The plugin's constructor: the public key and the name of the GameObject that gets the answers.</summary>
        public AdyenWrapper(object[] args)
        {
            receiver = args != null && args.Length > 1 ? args[1] as string : null;
        }

        public void Call(string methodName, object[] args)
        {
            if (methodName != "encryptCardInfo") return;
            var text = new StringBuilder();
            foreach (object arg in args ?? new object[0]) text.Append(arg).Append('\n');
            string token;
            using (var sha = SHA256.Create())
                token = "adyen-stand-in$" + Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
            EngineLoop.beforeFrame += () => SendMessage(receiver, "OnEncryptionSucceeded", token);
        }

        /// <summary>What the plugin's UnitySendMessage does: the named method of each behaviour on the named (active)
        /// GameObject is called with the text.</summary>
        static void SendMessage(string objectName, string method, string text)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null) return;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
            {
                MethodInfo handler = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                if (handler != null) handler.Invoke(behaviour, new object[] { text });
            }
        }
    }
}
