/// <summary>
/// Explicit values 0 and 1 fix each auth code type's numeric value.
/// </summary>
public enum TalkingDataAuthCodeType
{
    smsAuth = 0,            // 短信验证
    voiceCallAuth = 1,      // 语音验证
}
