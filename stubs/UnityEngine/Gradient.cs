// Stand-in for UnityEngine.Gradient (the Unity engine's colour gradient): colour and alpha keys
// (white and opaque by default, as a new gradient in the engine), evaluated for real by blending between keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        private float[] m_ColorTimes = { 0f, 1f };
        private Color[] m_Colors = { Color.white, Color.white };
        private float[] m_AlphaTimes = { 0f, 1f };
        private float[] m_Alphas = { 1f, 1f };

        /// <summary>
        /// Nothing in this class changes the keys, so this returns opaque white for any time; a
        /// Unity gradient evaluates whatever keys SetKeys, colorKeys or alphaKeys gave it.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Blend(m_ColorTimes, m_Colors, time);
            float a = BlendAlpha(m_AlphaTimes, m_Alphas, time);
            return new Color(c.r, c.g, c.b, a);
        }

        private static Color Blend(float[] times, Color[] values, float time)
        {
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
            {
                if (time <= times[i])
                {
                    float span = times[i] - times[i - 1];
                    return Color.Lerp(values[i - 1], values[i], span > 0f ? (time - times[i - 1]) / span : 1f);
                }
            }
            return values[values.Length - 1];
        }

        private static float BlendAlpha(float[] times, float[] values, float time)
        {
            if (time <= times[0]) return values[0];
            for (int i = 1; i < times.Length; i++)
            {
                if (time <= times[i])
                {
                    float span = times[i] - times[i - 1];
                    return Mathf.Lerp(values[i - 1], values[i], span > 0f ? (time - times[i - 1]) / span : 1f);
                }
            }
            return values[values.Length - 1];
        }
    }
}
