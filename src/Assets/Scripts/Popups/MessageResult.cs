// results a popup hands to its callback: an option's index, or no choice
public static class MessageResult {
    public const int Confirm = 0;
    public const int Dismiss = 1;
    public const int Timeout = -1;
}
