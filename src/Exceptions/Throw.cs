using System.Diagnostics.CodeAnalysis;

namespace SyleZo.Core.Exceptions;

/// <summary>
/// 异常抛出帮助类
/// </summary>
public static class Throw
{
    /// <summary>
    /// 抛出业务异常
    /// </summary>
    /// <param name="errorCode">错误码</param>
    /// <param name="args">消息参数</param>
    /// <exception cref="BizException">总是抛出</exception>
    [DoesNotReturn]
    public static void Biz(Enum errorCode, params object[] args)
    {
        throw new BizException(errorCode, errorCode.GetMessage(args));
    }
}
