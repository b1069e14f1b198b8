/// <summary>
/// Holds the web API's base address in a static field that any code can change.
/// </summary>
public class ApiSettings {
	public static string apiUrl = "https://api.musicservice.example";
}
