/// <summary>
/// Empty MonoBehaviour with only a parameterless constructor and no behaviour.
/// </summary>
public class PlayGamesScreen : UnityEngine.MonoBehaviour
{
    public PlayGamesScreen()
    {
    }
}
