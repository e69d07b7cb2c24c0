namespace SyleZo.Core.Resilience;

/// <summary>
/// 弹性执行器（由调用方按需注册）
/// </summary>
public interface IResilienceExecutor
{
}
