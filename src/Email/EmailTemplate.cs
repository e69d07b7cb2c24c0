/*
 * Turns a stored template into an EmailMessage by rendering Subject and Body through
 * TemplateRenderer with a variable dictionary, then copying the template's sender, Cc and Bcc onto
 * the message. Separately, it scans both texts with one shared compiled placeholder regex to list
 * the variable paths. It checks a dictionary against those paths by top-level key. It also
 * validates its own fields and addresses into a TemplateValidationResult.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace SyleZo.Core.Email;

/// <summary>
/// 邮件模板
/// </summary>
/// <remarks>
/// <para><b>意图</b>：定义邮件内容的模板，支持 {变量} 占位符替换。</para>
/// <para><b>必须遵守</b>：Id、Subject、Body 为必填属性。</para>
/// <para><b>禁止行为</b>：禁止在 Subject/Body 中使用未定义的变量格式（应使用 {path} 或 {path:format} 格式）。</para>
/// <para><b>注意事项</b>：变量支持嵌套路径（如 {user.name}）和格式化（如 {amount:N2}）。</para>
/// </remarks>
public class EmailTemplate
{
    /// <summary>
    /// 编译后的正则表达式缓存，避免每次渲染时重新编译
    /// </summary>
    private static readonly Regex PlaceholderPattern = new(
        @"\{(?<path>[^}:]+)(?::(?<format>[^}]+))?\}",
        RegexOptions.Compiled,
        TimeSpan.FromSeconds(1));

    /// <summary>
    /// 模板 ID
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// 模板名称
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 邮件主题
    /// </summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// 邮件正文
    /// </summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// 是否为 HTML
    /// </summary>
    public bool IsHtml { get; set; } = true;

    /// <summary>
    /// 发件人地址（覆盖默认配置）
    /// </summary>
    public string? FromAddress { get; set; }

    /// <summary>
    /// 发件人名称（覆盖默认配置）
    /// </summary>
    public string? FromName { get; set; }

    /// <summary>
    /// 抄送地址
    /// </summary>
    public List<string>? Cc { get; set; }

    /// <summary>
    /// 密送地址
    /// </summary>
    public List<string>? Bcc { get; set; }

    /// <summary>
    /// 附件文件路径
    /// </summary>
    public List<string>? AttachmentFiles { get; set; }

    /// <summary>
    /// 标签（用于分类和检索，如 "welcome", "notification", "system"）
    /// </summary>
    public List<string>? Tags { get; set; }

    /// <summary>
    /// 创建邮件消息
    /// </summary>
    public EmailMessage CreateMessage(Dictionary<string, object?> variables)
    {
        // Subject and body are rendered with the same dictionary; the addressing fields are copied
        // as literal strings and never pass through the renderer.
        var subject = ReplaceVariables(Subject, variables);
        var body = ReplaceVariables(Body, variables);

        var message = new EmailMessage(subject, body, IsHtml);

        // FromName is used only together with a non-blank FromAddress; on its own it is ignored,
        // and message.From stays null.
        if (!string.IsNullOrWhiteSpace(FromAddress))
        {
            message.From = new EmailAddress(FromAddress, FromName);
        }

        // Blank entries are skipped and the rest are added unvalidated; only Validate checks their
        // format.
        if (Cc is { Count: > 0 })
        {
            foreach (var cc in Cc.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                message.Cc.Add(new EmailAddress(cc));
            }
        }

        if (Bcc is { Count: > 0 })
        {
            foreach (var bcc in Bcc.Where(b => !string.IsNullOrWhiteSpace(b)))
            {
                message.Bcc.Add(new EmailAddress(bcc));
            }
        }

        return message;
    }

    /// <summary>
    /// 创建邮件消息（指定收件人）
    /// </summary>
    public EmailMessage CreateMessage(string to, Dictionary<string, object?> variables)
    {
        // The recipient is appended after the template's Cc and Bcc are set, with no blank check,
        // unlike the list overload.
        var message = CreateMessage(variables);
        message.To.Add(new EmailAddress(to));
        return message;
    }

    /// <summary>
    /// 创建邮件消息（指定收件人列表）
    /// </summary>
    public EmailMessage CreateMessage(IEnumerable<string> to, Dictionary<string, object?> variables)
    {
        var message = CreateMessage(variables);
        // Blank recipients are filtered out, so an all-blank list yields a message with no To
        // entries.
        foreach (var addr in to.Where(a => !string.IsNullOrWhiteSpace(a)))
        {
            message.To.Add(new EmailAddress(addr));
        }
        return message;
    }

    /// <summary>
    /// 使用 <see cref="TemplateRenderer"/> 渲染模板。
    /// 支持嵌套路径（如 {user.name}）和格式化（如 {amount:N2}）。
    /// </summary>
    private static string ReplaceVariables(string template, Dictionary<string, object?> variables)
    {
        return TemplateRenderer.Render(template, variables);
    }

    /// <summary>
    /// 提取模板中所有的变量名（不含花括号）。
    /// 使用静态正则缓存提升性能。
    /// </summary>
    public List<string> ExtractVariables()
    {
        var variables = new HashSet<string>();

        // The pattern takes the text before the first colon or closing brace as path and the rest
        // as format, so {amount:N2} gives amount, {user.name} gives user.name, and empty braces {}
        // do not match. The HashSet drops repeats across Subject and Body. A match running past
        // the one-second timeout throws RegexMatchTimeoutException during enumeration.
        var subjectMatches = PlaceholderPattern.Matches(Subject ?? string.Empty);
        foreach (Match match in subjectMatches)
        {
            variables.Add(match.Groups["path"].Value);
        }

        var bodyMatches = PlaceholderPattern.Matches(Body ?? string.Empty);
        foreach (Match match in bodyMatches)
        {
            variables.Add(match.Groups["path"].Value);
        }

        return variables.ToList();
    }

    /// <summary>
    /// 校验提供的变量字典是否覆盖了模板中所有的占位符。
    /// 返回缺失的变量名列表，全部覆盖时返回空列表。
    /// </summary>
    public List<string> ValidateVariables(Dictionary<string, object?> variables)
    {
        var required = ExtractVariables();
        var missing = new List<string>();

        // For {user.name}, a dictionary holding user passes even if that object lacks name; when
        // the root is absent, the full path user.name is what gets reported.
        foreach (var variable in required)
        {
            // 取出路径第一段作为顶层变量名进行匹配
            var rootKey = variable.Split('.').First();
            if (!variables.ContainsKey(rootKey))
            {
                missing.Add(variable);
            }
        }

        return missing;
    }

    /// <summary>
    /// 校验变量完整性，缺失时返回 false 并输出缺失的变量列表。
    /// </summary>
    public bool TryValidateVariables(
        Dictionary<string, object?> variables,
        out List<string> missingVariables)
    {
        // Delegates to ValidateVariables, so the out list is always non-null and is empty on
        // success.
        missingVariables = ValidateVariables(variables);
        return missingVariables.Count == 0;
    }

    /// <summary>
    /// 验证模板本身的完整性（字段合法性检查，不依赖具体变量值）。
    /// 包括：ID 非空、主题/正文非空、地址格式合法、抄送/密送地址格式合法。
    /// </summary>
    public TemplateValidationResult Validate()
    {
        // Every check runs and each error is collected rather than stopping at the first, so one
        // call can report a blank Id and a bad Cc address together.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Id))
        {
            errors.Add("模板 ID 不能为空");
        }

        if (string.IsNullOrWhiteSpace(Subject))
        {
            errors.Add("邮件主题不能为空");
        }

        if (string.IsNullOrWhiteSpace(Body))
        {
            errors.Add("邮件正文不能为空");
        }

        // A blank FromAddress is allowed, because CreateMessage then leaves the message's sender
        // unset.
        if (!string.IsNullOrWhiteSpace(FromAddress) && !EmailValidator.IsValidEmailAddress(FromAddress))
        {
            errors.Add($"发件人地址格式无效: {FromAddress}");
        }

        if (Cc is { Count: > 0 })
        {
            foreach (var cc in Cc.Where(c => !string.IsNullOrWhiteSpace(c)))
            {
                if (!EmailValidator.IsValidEmailAddress(cc))
                {
                    errors.Add($"抄送地址格式无效: {cc}");
                }
            }
        }

        if (Bcc is { Count: > 0 })
        {
            foreach (var bcc in Bcc.Where(b => !string.IsNullOrWhiteSpace(b)))
            {
                if (!EmailValidator.IsValidEmailAddress(bcc))
                {
                    errors.Add($"密送地址格式无效: {bcc}");
                }
            }
        }

        // Variables is filled even when IsValid is false, by running the regex scan over Subject
        // and Body again.
        return new TemplateValidationResult
        {
            IsValid = errors.Count == 0,
            Errors = errors,
            Variables = ExtractVariables()
        };
    }
}

/// <summary>
/// 模板校验结果。
/// </summary>
public class TemplateValidationResult
{
    /// <summary>
    /// As set by EmailTemplate.Validate, true exactly when Errors is empty.
    /// </summary>
    public bool IsValid { get; set; }

    public List<string> Errors { get; set; } = [];

    public List<string> Variables { get; set; } = [];
}
