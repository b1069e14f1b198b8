using System.Collections.Generic;
using UniRx;

/// <summary>
/// Holds a PlayerSynth that is loaded asynchronously and queues actions
/// until the synth is available.
/// </summary>
public class PlayerSynthProxy : System.IDisposable
{
    private readonly List<System.Action<PlayerSynth>> _afterPlayerSynthLoaded = 
        new List<System.Action<PlayerSynth>>();
    
    private System.IDisposable _subscription;
    private PlayerSynth _playerSynth;

    public void Dispose()
    {
        UnloadSynth();
    }

    public void LoadSynth(AudioEngine audioEngine, string guitarPraDataSetPath, float pluckingAmplificationF = 100f)
    {
        // Any earlier load or synth is released first, so a result from an old load can't replace
        // the new one.
        UnloadSynth();
        
        // Callbacks move to the main thread, so queued actions and _playerSynth are touched only
        // there.
        _subscription = PlayerSynth.MakeSynth(audioEngine, guitarPraDataSetPath, pluckingAmplificationF)
            .ObserveOnMainThread()
            .Subscribe(synth => PlayerSynthLoaded(synth));
    }

    public void UnloadSynth()
    {
        Disposable.SafeDispose(ref _subscription);
        // Disposing the subscription first stops a load in progress from delivering a synth after
        // unload.
        Disposable.SafeDispose(ref _playerSynth);
    }

    public PlayerSynth GetSynthIfLoaded()
    {
        return _playerSynth;
    }

    /// <summary>
    /// Runs the action right away if the synth is loaded, or once it has loaded
    /// if loading is in progress.
    /// </summary>
    public void DoWithSynth(System.Action<PlayerSynth> action)
    {
        // With no synth and no load in progress, the action is dropped without being run.
        if (_playerSynth != null)
        {
            action(_playerSynth);
        }
        else if (_subscription != null)
        {
            _afterPlayerSynthLoaded.Add(action);
        }
    }
    
    private void PlayerSynthLoaded(PlayerSynth playerSynth)
    {
        _playerSynth = playerSynth;
        foreach (var action in _afterPlayerSynthLoaded)
        {
            action(_playerSynth);
        }
        // The queue is cleared only after every action has run, so an action that throws leaves
        // the queue uncleared.
        _afterPlayerSynthLoaded.Clear();
        // Clearing the subscription marks the load as finished; from now on DoWithSynth runs
        // actions at once.
        _subscription = null;
    }
}
