namespace SyleZo.Core.Configuration;

/// <summary>
/// 可配置选项标记接口
/// </summary>
public interface IConfigurableOptions
{
}
