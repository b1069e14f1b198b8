public class CoordsToExerciseTimeConverter
{
}
