// The game's kinds of annotated score regions (see ChordRegionAnnotations.AnnotationParser).
namespace MusicScore
{
    public enum ScoreRegionType
    {
        ArpeggioArea,
        ArpeggioAreaWithDiagram,
        ClearArpeggioArea,
        StrummingArea,
        ChordChart,
        Strumming = StrummingArea
    }
}
