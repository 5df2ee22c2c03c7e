/// <summary>
/// Empty MonoBehaviour with only a parameterless constructor and no behaviour.
/// </summary>
public class PlayGamesWidget : UnityEngine.MonoBehaviour
{
    public PlayGamesWidget()
    {
    }
}
