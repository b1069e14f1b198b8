// Part of the game's Guitar Pro model (PhoneGuitarTab.Tablature.GuitarPro), filled by GpReader from .gp3/.gp4/.gp5 files.
namespace PhoneGuitarTab.Tablature.GuitarPro
{
    /// <summary>Slide kinds of a note.</summary>
    public enum Slide
    {
        None,
        ShiftSlide,
        LegatoSlide,
        SlideOutDownwards,
        SlideOutUpwards,
        SlideIntoFromBelow,
        SlideIntoFromAbove
    }
}
