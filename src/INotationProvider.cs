/// <summary>What notation the gameplay screens draw; NotationManager provides it.</summary>
public interface INotationProvider
{
}
