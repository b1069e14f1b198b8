/*
 * Maps a strum direction to the matching bow technical item, up to UpBow and down to DownBow; null
 * or any other value yields null.
 */
using MusicXMLUtils.Structure;

public static class StrumDirectionExtensions {
    public static TechnicalItem? ToTechnicalItem(this StrumDirection? strumDirection) {
        if (strumDirection.HasValue) {
            switch (strumDirection.Value) {
                case StrumDirection.Up:
                    return TechnicalItem.UpBow;
                case StrumDirection.Down:
                    return TechnicalItem.DownBow;
            }
        }
        return null;
    }
} 
