/// <summary>
/// One step of screen navigation history: which screen type to show, in which scene, with what
/// arguments.
/// </summary>
public class ScreenManagerHistoryEntry
{
    public System.Type ScreenType;
    public bool ShowTransition;
    public string SceneName;
    public object[] Parameters;
    
    public ScreenManagerHistoryEntry(System.Type sType, string sceneName, bool showTransition, object[] parameters)
    {
        this.ScreenType = sType;
        this.Parameters = parameters;
        this.ShowTransition = showTransition;
        this.SceneName = sceneName;
    }

    public ScreenManagerHistoryEntry(System.Type sType) {
        this.ScreenType = sType;
    }

    /// <summary>
    /// Equal only when screen types match and every parameter is the same reference (!= on object
    /// compares references, so boxed equal values differ). Throws if either Parameters is null,
    /// which the one-argument constructor leaves it.
    /// </summary>
    public static bool ObjectComparer(ScreenManagerHistoryEntry a, ScreenManagerHistoryEntry b) {
        bool result = true;
        if (a.ScreenType == b.ScreenType) {
            if (a.Parameters.Length == b.Parameters.Length) {
                for (int i = 0; i < a.Parameters.Length; i++) {
                    if (a.Parameters[i] != b.Parameters[i]) {
                        result = false;
                        break;
                    }
                }
            }
            else {
                result = false;
            }
        }else {
            result = false;
        }
        return result;
    }
}
