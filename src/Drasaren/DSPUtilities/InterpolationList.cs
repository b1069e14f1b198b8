/*
 * Maps a key to a value by linear interpolation between paired keys in ascending order, and clamps
 * to the end values outside the key range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    public class InterpolationList
    {
        private List<float> keys;
        private List<float> values;

        public InterpolationList(List<float> keys, List<float> values)
        {
            // The caller's lists are stored, not copied, so later changes to them affect lookups.
            this.keys = keys;
            this.values = values;
        }

        /// <summary>
        /// Finds the first key greater than the input. With keys 0,10,20, values 1,3,5 and key 5,
        /// index is 1, factor is 0.5 and the result is 2. Ascending keys keep key1 above key0, so
        /// the division never hits zero, and both lists must be non-empty and the same length.
        /// </summary>
        public float GetValue(float key)
        {
            int index = 0;
            for(; index < keys.Count; index++) {
                if(keys[index] > key) {
                    break;
                }
            }

            if(index == 0) {
                // below min
                return values[0];
            } else if(index >= keys.Count) {
                // beyond max
                return values[keys.Count-1];
            } else {
                // interpolate
                float key0 = keys[index-1];
                float key1 = keys[index];
                float value0 = values[index-1];
                float value1 = values[index];
                float factor = (key - key0)/(key1 - key0);
                return (1 - factor) * value0 + factor * value1;
            }
        }
    }
}
