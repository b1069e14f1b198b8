using System;

namespace MusicScore {
    /// <summary>
    /// Describes an octave shift.
    /// </summary>
    public class OctaveShift
    {
        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="OctaveShift"/> with given values.
        /// </summary>
        /// <param name="type">Octave shift type.</param>
        /// <param name="amount">Octave shift amount.</param>
        public OctaveShift(OctaveShiftType type, OctaveShiftAmount amount)
        {
            Type = type;
            Amount = amount;
        }

        /// <summary>
        /// Constructs a new empty <see cref="OctaveShift"/>.
        /// </summary>
        public OctaveShift() : this(OctaveShiftType.Up, OctaveShiftAmount.One)
        {            
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Type of octave shiftment.
        /// </summary>
        public OctaveShiftType Type { get; set; }

        /// <summary>
        /// Gets or sets the amount of octave shiftment.
        /// </summary>
        public OctaveShiftAmount Amount { get; set; }

        #endregion        

        #region Others

        public override string ToString()
        {
            return string.Format("[Octave shift: Type={0}, Amount={1}]", Type.GetXmlString(), Amount.GetXmlString());
        }

        /// <summary>
        /// Shift in octaves.
        /// </summary>
        public int ShiftInOctaves
        {
            // Up gives +1 and Down gives -1 times the octave count, and Stop gives 0. For example,
            // Down with amount Two gives -2.
            get { return Type.GetShiftDirection() * Amount.GetOctaveCount(); }
        }

        /// <summary>
        /// Shift in diatonic steps.
        /// </summary>
        public int ShiftInSteps
        {
            // There are seven diatonic steps per octave, so a shift of -2 octaves is -14 steps.
            get { return ShiftInOctaves * 7; }
        }

        #endregion        
    }
}
