/// <summary>
/// The shared behaviour that runs coroutines for objects that are not behaviours themselves or
/// may be destroyed before their coroutine ends; PrivarenInitializer creates it at start.
/// </summary>
public class CoroutineRunner : SingletonBehaviour<CoroutineRunner>
{
}
