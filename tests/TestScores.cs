// MusicXML pieces shared by the tests that build their own scores.
static class TestScores
{
    // The staff details of a six-string TAB staff in standard tuning (E2 A2 D3 G3 B3 E4).
    public const string StandardTuningTabStaff = @"
        <staff-details>
          <staff-lines>6</staff-lines>
          <staff-tuning line=""1""><tuning-step>E</tuning-step><tuning-octave>2</tuning-octave></staff-tuning>
          <staff-tuning line=""2""><tuning-step>A</tuning-step><tuning-octave>2</tuning-octave></staff-tuning>
          <staff-tuning line=""3""><tuning-step>D</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""4""><tuning-step>G</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""5""><tuning-step>B</tuning-step><tuning-octave>3</tuning-octave></staff-tuning>
          <staff-tuning line=""6""><tuning-step>E</tuning-step><tuning-octave>4</tuning-octave></staff-tuning>
        </staff-details>
";

    // The start of a one-part guitar score up to the end of its first measure's attributes: one division a
    // quarter, 4/4, a standard-tuning TAB staff.
    public const string TabMeasureHead = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<score-partwise version=""3.0"">
  <part-list><score-part id=""P1""><part-name>Guitar</part-name></score-part></part-list>
  <part id=""P1"">
    <measure number=""1"">
      <attributes>
        <divisions>1</divisions>
        <time><beats>4</beats><beat-type>4</beat-type></time>
        <clef><sign>TAB</sign><line>5</line></clef>
" + StandardTuningTabStaff + @"      </attributes>
";
}
