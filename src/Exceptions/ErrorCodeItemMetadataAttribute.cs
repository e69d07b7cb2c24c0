namespace SyleZo.Core.Exceptions;

/// <summary>
/// 错误码元数据（消息模板、错误码文本与状态码）
/// </summary>
/// <param name="message">消息模板（可含 {0} 等占位符）</param>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ErrorCodeItemMetadataAttribute(string message) : Attribute
{
    /// <summary>
    /// 消息模板
    /// </summary>
    public string Message { get; } = message;

    /// <summary>
    /// 错误码文本
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// 状态码
    /// </summary>
    public int StatusCode { get; set; }
}
