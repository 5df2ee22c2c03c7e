/*
 * Asset-stored settings for one channel: package name, channel name and id, and a reward-button
 * flag.
 */
using UnityEngine;

public class ChannelConfig : ScriptableObject {

    public string packageName;
    public string channelName;
    public string channelId;
    public bool isShowRewardButton;
    
}
