/// <summary>
/// One phase of the shield voice trainer (countdown, calibration, play). The controller hands the
/// active phase the frame time and the microphone level each frame.
/// </summary>
public interface IGameStatus
{
    void Update(float deltaTime, float normalizedInputLevel, float inputLevel);
}
