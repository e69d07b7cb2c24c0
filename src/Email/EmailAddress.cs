/*
 * Holds one sender or recipient address with an optional display name, checks it through
 * EmailValidator on request, and renders the pair in mail header form.
 */
namespace SyleZo.Core.Email;

public class EmailAddress
{
    public string Name { get; set; }

    public string Address { get; set; } = string.Empty;

    public EmailAddress()
    {
    }

    public EmailAddress(string address, string name = null)
    {
        Address = address;
        Name = name;
    }

    public static EmailAddress Create(string address, string name = null)
    {
        return new EmailAddress(address, name);
    }

    /// <summary>
    /// Returns false with result null for a blank address or one EmailValidator rejects, so a true
    /// return always carries a built instance.
    /// </summary>
    public static bool TryCreate(string address, out EmailAddress result, string name = null)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        if (!EmailValidator.IsValidEmailAddress(address))
        {
            return false;
        }

        result = new EmailAddress(address, name);
        return true;
    }

    public bool IsValid()
    {
        return EmailValidator.IsValidEmailAddress(Address);
    }

    public override string ToString()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            return Address;
        }

        // RFC 5322 要求显示名中的特殊字符必须转义：双引号和反斜杠；
        // 控制字符需替换以避免构造非法邮件头（防止邮件头注入）
        var escapedName = Name
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\r", "\\r")
            .Replace("\n", "\\n")
            .Replace("\t", "\\t");
        return $"\"{escapedName}\" <{Address}>";
    }
}
