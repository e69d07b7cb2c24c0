using Microsoft.Extensions.Configuration;

namespace SyleZo.Core.Configuration;

/// <summary>
/// 可配置选项接口（支持绑定后的修正）
/// </summary>
/// <typeparam name="TOptions">选项类型</typeparam>
public interface IConfigurableOptions<TOptions> : IConfigurableOptions
    where TOptions : class
{
    /// <summary>
    /// 选项验证器类型（null 表示不验证）
    /// </summary>
    Type? ValidatorType { get; }

    /// <summary>
    /// 配置绑定及 Configure 委托之后对选项进行修正
    /// </summary>
    /// <param name="options">选项实例</param>
    /// <param name="configuration">配置</param>
    void PostConfigure(TOptions options, IConfiguration configuration)
    {
    }
}
