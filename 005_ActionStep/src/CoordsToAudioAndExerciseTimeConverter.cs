public class CoordsToAudioAndExerciseTimeConverter
{
}
