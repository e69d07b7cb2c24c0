namespace SyleZo.Core.Exceptions;

/// <summary>
/// 业务异常（携带错误码及其消息）
/// </summary>
/// <param name="errorCode">错误码</param>
/// <param name="message">消息</param>
public class BizException(Enum errorCode, string message) : Exception(message)
{
    /// <summary>
    /// 错误码
    /// </summary>
    public Enum ErrorCode { get; } = errorCode;
}
