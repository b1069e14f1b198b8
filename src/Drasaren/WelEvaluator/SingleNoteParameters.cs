namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Weights and thresholds of the single-note (and bend) scoring, one row a difficulty level
    /// (row 0: the bends' strength), for six strings.
    /// singleNotePars, 30 columns a microphone: [string] weight of the path salience, [6 + string]
    /// weight of the mean salience, [12 + string] constant, [18 + string] weight of the neighbour
    /// notes, [24 + string] limit of the neighbours. Points = the weighted sum, 0 to 100.
    /// singleNoteThreshs: [string] least onset rise against the mic level (punch), [6 + string]
    /// least onset rise against the frame's strongest rise (relative punch), [12 + string] least
    /// share of the mic level left after crosstalk. The pass mark of the points is 70.
    /// </summary>
    internal static class SingleNoteParameters
    {
        public static readonly float[,] singleNotePars = Rows(3, 30,
            new[] { 100f, 0f, 0f, -20f, 1.5f });

        public static readonly float[,] singleNoteThreshs = Rows(3, 18,
            new[] { 0.3f, 0.2f, 0.3f });

        /// <summary>The column of a string in the tables (the same for every instrument and note).</summary>
        public static int StringColumn(Instrument instrument, sbyte midiNote, int stringIndex, int micId, object overrides)
        {
            return stringIndex;
        }

        static float[,] Rows(int levels, int columns, float[] valuePerBlockOfSix)
        {
            var table = new float[levels, columns];
            for (int level = 0; level < levels; level++)
                for (int column = 0; column < columns; column++)
                    table[level, column] = valuePerBlockOfSix[column / 6];
            return table;
        }
    }
}
