// Stand-in for the Android full-screen video plugin's message handler (a native Android plugin that
// the game sets up again after each video, on Android only). getInst gives the one handler;
// InitializeHandler has nothing to set up: there is no native plugin on this machine.
public class PluginMsgHandler
{
    private static PluginMsgHandler instance;

    public static PluginMsgHandler getInst()
    {
        if (instance == null)
        {
            instance = new PluginMsgHandler();
        }
        return instance;
    }

    public void InitializeHandler()
    {
    }
}
