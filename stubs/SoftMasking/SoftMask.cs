// Stand-in for SoftMasking.SoftMask: a soft (alpha) mask component; keeps its channel weights and enabled state (nothing is drawn).
using UnityEngine;
using UnityEngine.EventSystems;

namespace SoftMasking
{
    public class SoftMask : UIBehaviour
    {
        [SerializeField] private Color m_ChannelWeights = new Color(0f, 0f, 0f, 1f);

        public Color channelWeights
        {
            get { return m_ChannelWeights; }
            set { m_ChannelWeights = value; }
        }
    }
}
