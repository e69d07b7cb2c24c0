namespace SyleZo.Core.Common;

/// <summary>
/// 参数检查帮助类
/// </summary>
public static class Ensure
{
    /// <summary>
    /// 确保值不为 null
    /// </summary>
    /// <param name="value">值</param>
    /// <param name="paramName">参数名</param>
    /// <returns>原值</returns>
    /// <exception cref="ArgumentNullException">值为 null</exception>
    public static T NotNull<T>(T? value, string paramName)
        where T : class
    {
        return value ?? throw new ArgumentNullException(paramName);
    }
}
