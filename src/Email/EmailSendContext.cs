/*
 * Carries one message through a send, with a generated Id, timing fields and a free-form Items bag
 * that the indexer reads and writes.
 */
namespace SyleZo.Core.Email;

public class EmailSendContext
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public EmailMessage Message { get; set; } = null!;

    public EmailPriority Priority { get; set; } = EmailPriority.Normal;

    public List<string> Tags { get; set; } = [];

    public Dictionary<string, object> Items { get; set; } = [];

    public EmailSendContext()
    {
    }

    public EmailSendContext(EmailMessage message)
    {
        Message = message;
    }

    public string? CorrelationId { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Null until EndTime is set; StartTime has no default, so an unset start measures from
    /// DateTime.MinValue.
    /// </summary>
    public TimeSpan? GetElapsedTime() =>
        EndTime.HasValue ? EndTime.Value - StartTime : null;

    public object? this[string key]
    {
        get => Items.TryGetValue(key, out var value) ? value : null;
        // Assigning null removes the key, so the bag never holds null values and a missing key
        // also reads as null.
        set
        {
            if (value != null)
            {
                Items[key] = value;
            }
            else
            {
                Items.Remove(key);
            }
        }
    }
}
