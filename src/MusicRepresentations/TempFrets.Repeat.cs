/*
 * Exposes an sbyte array as IFrets by keeping the array reference and reading frets and count from
 * it.
 */
namespace MusicRepresentations {
    public struct TempFrets : IFrets {
        private readonly sbyte[] _internalFrets;

        public TempFrets(sbyte[] internalFrets) {
            _internalFrets = internalFrets;
        }

        public sbyte this[int stringIndex] => _internalFrets[stringIndex];

        public int Length => _internalFrets.Length;
    }
}
