namespace SyleZo.Core.Email;

/// <summary>
/// 空值处理方式
/// </summary>
public enum NullValueHandling
{
    /// <summary>
    /// 替换为空字符串
    /// </summary>
    Empty = 0,

    /// <summary>
    /// 保留原始占位符 {{key}}
    /// </summary>
    Preserve = 1,

    /// <summary>
    /// 使用配置的默认值替换
    /// </summary>
    Default = 2
}
