/// <summary>
/// Explicit values keep the numbering fixed if members are reordered.
/// </summary>
public enum TalkingDataEAuthType
{
	TDEAuthTypeApplyCode = 0,		// 通过申验证码
	TDEAuthTypeChecker = 1,			// 核验验证码
	TDEAuthTypePhoneMatch = 2,		// 一键登录（手机认证）
	TDEAuthTypeBind = 3,			// 绑定
	TDEAuthTypeUnBind = 4,			// 解除绑定
}
