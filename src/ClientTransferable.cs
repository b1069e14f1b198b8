/// <summary>
/// Data that a backend fetches from the server and hands to the client, such as a service status.
/// </summary>
public abstract class ClientTransferable
{
}
