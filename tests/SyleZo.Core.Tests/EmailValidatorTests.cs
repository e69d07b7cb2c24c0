/*
 * Tests for the email address rules, the order in which message validation reports failures, and
 * how EmailAddress formats itself. Each failing message case is checked through both entry points.
 * The throwing ValidateMessage must give a given error code and text, and TryValidateMessage must
 * return false with the same text in its out string. The two paths have to stay in step.
 */
using SyleZo.Core.Email;
using SyleZo.Core.Exceptions;

namespace SyleZo.Core.Tests;

public class EmailValidatorTests
{
    /// <summary>
    /// Returns a message with one valid recipient, a subject and a body. Each failing case below
    /// adds exactly one defect to it.
    /// </summary>
    private static EmailMessage Valid() => EmailMessage.Create("to@example.com", "Subject", "Body");

    [Fact]
    public void Validator_ChecksAddressesAndReportsCodes()
    {
        // Dots and "+" in the local part are accepted.
        Assert.True(EmailValidator.IsValidEmailAddress("a.b+c@example.co"));
        Assert.False(EmailValidator.IsValidEmailAddress("no-at.example.com"));
        // This fails while "example.co" passes, so a one-character top-level label is rejected.
        Assert.False(EmailValidator.IsValidEmailAddress("a@example.c"));
        Assert.False(EmailValidator.IsValidEmailAddress(" "));

        var ex = Assert.Throws<BizException>(() => EmailValidator.ValidateEmailAddress("bad"));
        Assert.Equal(EmailErrorCode.InvalidEmailAddress, ex.ErrorCode);
        Assert.Equal("邮件地址格式无效: bad", ex.Message);

        var addresses = new[] { new EmailAddress("ok@example.com"), new EmailAddress("bad") };
        // FilterValidAddresses drops the malformed entry instead of throwing.
        Assert.Equal(["ok@example.com"], EmailValidator.FilterValidAddresses(addresses).Select(a => a.Address));
    }

    [Fact]
    public void ValidateMessage_ThrowsFirstFailureWithItsCodeAndText()
    {
        // The defaults of 0 for both limits are passed through unchanged when a case does not set
        // them.
        void AssertFails(EmailMessage message, EmailErrorCode code, string text, int maxAttachment = 0, int maxTotal = 0)
        {
            var ex = Assert.Throws<BizException>(() => EmailValidator.ValidateMessage(message, maxAttachment, maxTotal));
            Assert.Equal(code, ex.ErrorCode);
            Assert.Equal(text, ex.Message);
            Assert.False(EmailValidator.TryValidateMessage(message, out var error, maxAttachment, maxTotal));
            Assert.Equal(text, error);
        }

        // A blank Cc entry is passed over rather than rejected. A 2-byte attachment passes a
        // 2-byte limit, so the limit is inclusive.
        EmailValidator.ValidateMessage(Valid().AddCc(" ").AddAttachment("a.txt", [1, 2]), 2);
        Assert.True(EmailValidator.TryValidateMessage(Valid(), out _));

        // This constructor gives no recipients at all.
        AssertFails(new EmailMessage("s", "b"), EmailErrorCode.RecipientsEmpty, "收件人地址不能为空");
        // "x@y" has no dotted domain. Bcc and ReplyTo are checked the same way, and the offending
        // address is quoted in the text.
        AssertFails(Valid().AddTo("x@y"), EmailErrorCode.InvalidEmailAddress, "邮件地址格式无效: x@y");
        AssertFails(Valid().AddBcc("bcc"), EmailErrorCode.InvalidEmailAddress, "邮件地址格式无效: bcc");
        AssertFails(Valid().SetReplyTo("reply"), EmailErrorCode.InvalidEmailAddress, "邮件地址格式无效: reply");
        AssertFails(EmailMessage.Create("to@example.com", " ", "b"), EmailErrorCode.SubjectEmpty, "邮件主题不能为空");
        AssertFails(Valid().AddAttachment(" ", [1]), EmailErrorCode.AttachmentFilenameEmpty, "附件文件名不能为空");
        AssertFails(Valid().AddAttachment("e.txt", []), EmailErrorCode.AttachmentEmpty, "附件内容不能为空: e.txt");
        // 3 bytes against a per-attachment limit of 2.
        AssertFails(Valid().AddAttachment("big.bin", [1, 2, 3]), EmailErrorCode.AttachmentTooLarge, "附件 'big.bin' 大小超出限制: 3 字节，最大允许: 2 字节", 2);
        // Each 2-byte attachment fits the per-attachment limit of 2, but their sum of 4 exceeds
        // the total limit of 3. The text reports the summed size.
        AssertFails(Valid().AddAttachment("a", [1, 2]).AddAttachment("b", [3, 4]), EmailErrorCode.TotalSizeTooLarge, "邮件总大小超出限制: 4 字节，最大允许: 3 字节", 2, 3);
    }

    [Fact]
    public void EmailAddress_TryCreateAndToString()
    {
        // The display name holds quotes and CRLF. ToString wraps it in quotes and escapes each of
        // these as a backslash sequence, so no raw line break reaches a header.
        Assert.True(EmailAddress.TryCreate("ann@example.com", out var address, "Ann \"A\"\r\n"));
        Assert.Equal("\"Ann \\\"A\\\"\\r\\n\" <ann@example.com>", address.ToString());
        Assert.Equal("ann@example.com", new EmailAddress("ann@example.com").ToString());
        // On failure the out value is set to null.
        Assert.False(EmailAddress.TryCreate("not an address", out var invalid));
        Assert.Null(invalid);
    }
}
