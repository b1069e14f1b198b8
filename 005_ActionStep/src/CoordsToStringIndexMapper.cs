public class CoordsToStringIndexMapper
{
}
