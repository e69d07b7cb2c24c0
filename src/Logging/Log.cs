namespace SyleZo.Core.Logging;

/// <summary>
/// 日志入口（转发到 Serilog 静态日志器，消息为 Serilog 模板）
/// </summary>
public static class Log
{
    /// <summary>
    /// 调试日志
    /// </summary>
    public static void Debug(string messageTemplate, params object?[] args) => Serilog.Log.Debug(messageTemplate, args);

    /// <summary>
    /// 信息日志
    /// </summary>
    public static void Information(string messageTemplate, params object?[] args) => Serilog.Log.Information(messageTemplate, args);

    /// <summary>
    /// 警告日志
    /// </summary>
    public static void Warning(string messageTemplate, params object?[] args) => Serilog.Log.Warning(messageTemplate, args);

    /// <summary>
    /// 错误日志
    /// </summary>
    public static void Error(string messageTemplate, params object?[] args) => Serilog.Log.Error(messageTemplate, args);
}
