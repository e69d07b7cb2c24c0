using System.Reflection;

namespace SyleZo.Core.Exceptions;

/// <summary>
/// 错误码扩展
/// </summary>
public static class ErrorCodeExtensions
{
    /// <summary>
    /// 获取错误码的消息，并以参数填充占位符（无元数据时返回枚举名称）
    /// </summary>
    /// <param name="errorCode">错误码</param>
    /// <param name="args">消息参数</param>
    /// <returns>消息文本</returns>
    public static string GetMessage(this Enum errorCode, params object[] args)
    {
        var metadata = errorCode.GetType().GetField(errorCode.ToString())?.GetCustomAttribute<ErrorCodeItemMetadataAttribute>();
        var message = metadata?.Message ?? errorCode.ToString();
        return args.Length == 0 ? message : string.Format(message, args);
    }
}
