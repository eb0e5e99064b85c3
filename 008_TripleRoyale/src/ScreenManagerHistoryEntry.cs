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
    /// compares references, so boxed equal values differ). A null Parameters, which the
    /// one-argument constructor leaves, counts as an empty list.
    /// </summary>
    public static bool ObjectComparer(ScreenManagerHistoryEntry a, ScreenManagerHistoryEntry b) {
        bool result = true;
        if (a.ScreenType == b.ScreenType) {
            object[] pa = a.Parameters ?? new object[0];
            object[] pb = b.Parameters ?? new object[0];
            if (pa.Length == pb.Length) {
                for (int i = 0; i < pa.Length; i++) {
                    if (pa[i] != pb[i]) {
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
