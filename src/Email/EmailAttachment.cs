/*
 * Describes one attached file as a name, raw bytes and a MIME type, and can load one from disk,
 * picking the type from the file extension when none is given.
 */
namespace SyleZo.Core.Email;

public class EmailAttachment
{
    public string FileName { get; set; } = string.Empty;

    public byte[] Content { get; set; } = [];

    public string ContentType { get; set; } = "application/octet-stream";

    public EmailAttachment()
    {
    }

    public EmailAttachment(string fileName, byte[] content, string contentType = "application/octet-stream")
    {
        FileName = fileName;
        Content = content;
        ContentType = contentType;
    }

    public static EmailAttachment Create(string fileName, byte[] content, string contentType = "application/octet-stream")
    {
        return new EmailAttachment(fileName, content, contentType);
    }

    /// <summary>
    /// Reads the whole file into memory and keeps only the last path segment as the name; a
    /// caller-supplied contentType wins over the extension lookup, even an empty string, since only
    /// null falls through.
    /// </summary>
    public static async Task<EmailAttachment> FromFileAsync(
        string filePath,
        string contentType = null,
        CancellationToken cancellationToken = default)
    {
        var fileName = Path.GetFileName(filePath);
        var content = await File.ReadAllBytesAsync(filePath, cancellationToken);
        var mimeType = contentType ?? GetMimeType(fileName);

        return new EmailAttachment(fileName, content, mimeType);
    }

    private static string GetMimeType(string fileName)
    {
        // Lower-casing makes the match case-insensitive, so Report.PDF maps to application/pdf; a
        // name with no extension yields an empty string and lands on the octet-stream default.
        var ext = Path.GetExtension(fileName).ToLowerInvariant();

        return ext switch
        {
            ".pdf" => "application/pdf",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".txt" => "text/plain",
            ".htm" or ".html" => "text/html",
            ".zip" => "application/zip",
            _ => "application/octet-stream"
        };
    }
}
