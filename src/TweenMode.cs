/// <summary>
/// Tween repeat modes numbered from 1, so default(TweenMode) matches no member.
/// </summary>
public enum TweenMode {
  Once = 1,
  Loop,
  PingPong
}
