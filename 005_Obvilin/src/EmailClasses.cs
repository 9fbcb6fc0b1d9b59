using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MimeKit;

/// <inheritdoc />
/// <summary>
/// Exception carrying the validation issues of a batch
/// </summary>
[Serializable]
public sealed class BatchException : Exception
{
    private readonly IReadOnlyList<ValidationIssue> resultDetails;

    /// <inheritdoc />
    public BatchException(IReadOnlyList<ValidationIssue> resultDetails)
    {
        // Only this constructor sets the issues; after the other constructors or deserialization,
        // GetItems returns null.
        this.resultDetails = resultDetails;
    }

    /// <inheritdoc />
    public BatchException(string message) : base(message)
    {
    }

    /// <inheritdoc />
    public BatchException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <inheritdoc />
    protected BatchException(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Issues reported for the batch
    /// </summary>
    public IReadOnlyList<ValidationIssue> GetItems()
    {
        return resultDetails;
    }
}

/// <inheritdoc />
/// <summary>
///  Outbound email message
/// </summary>
internal sealed class NotificationMessage : IEquatable<NotificationMessage>
{
    private ReportKind account;

    /// <summary>
    /// Holds the subject; GetSubject and SetSubject read and write it.
    /// </summary>
    private string fromAddress;

    private string content;

    private MimePart file;

    private TaskCompletionSource<bool> TcsWait;

    public NotificationMessage(ReportKind account, string fromAddress, string content, MimePart file = null)
    {
        this.account = account;
        this.fromAddress = fromAddress;
        this.content = content;
        this.file = file;
    }

    protected NotificationMessage(NotificationMessage original)
    {
        account = original.account;
        fromAddress = original.fromAddress;
        content = original.content;
        file = original.file;
        // The copy shares the same wait source, so completing either one completes both, and the
        // copy stays equal to the original.
        TcsWait = original.TcsWait;
    }

    protected Type GetRuntimeType()
    {
        return typeof(NotificationMessage);
    }

    public ReportKind GetAccount()
    {
        return account;
    }

    public void SetAccount(ReportKind value)
    {
        account = value;
    }

    public string GetSubject()
    {
        return fromAddress;
    }

    public void SetSubject(string value)
    {
        fromAddress = value;
    }

    public string GetBody()
    {
        return content;
    }

    public void SetBody(string value)
    {
        content = value;
    }

    public MimePart Attachment
    {
        get => file;
        set => file = value;
    }

    public void StartTimeout(TimeSpan timeout)
    {
        TcsWait = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Each call replaces the wait source; the delay settles it with false unless Complete sets
        // true first, and whichever comes first wins. Continuations run asynchronously, so
        // awaiters never run inline on the thread that calls Complete or on the timer.
        Task.Delay(timeout).ContinueWith(task => TcsWait.TrySetResult(false));
    }

    public void Complete()
    {
        // Does nothing before StartTimeout has been called.
        TcsWait?.TrySetResult(true);
    }

    public Task GetCompletionTask()
    {
        // Before StartTimeout this returns an already completed task, so waiting never blocks.
        var t = TcsWait?.Task;
        return t ?? Task.CompletedTask;
    }

    public MimeMessage BuildMessage(InternetAddressList emailFrom, MailboxAddress emailTo)
    {
        var bbuilder = new BodyBuilder();
        bbuilder.TextBody = GetBody();
        if (Attachment != null) bbuilder.Attachments.Add(Attachment);
        var subject = GetSubject();
        var email = new MimeMessage(new[] {emailTo}, emailFrom, subject, bbuilder.ToMessageBody());

        return email;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        var builder = new System.Text.StringBuilder();

        builder.Append("DispatchedEmail");
        builder.Append(" { ");
        // AppendFields always returns true, giving "DispatchedEmail { Recipient = ..., TcsWait =
        // ... }".
        if (AppendFields(builder)) builder.Append(' ');
        builder.Append('}');

        return builder.ToString();
    }

    /// <exclude />
    protected bool AppendFields(System.Text.StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack if
        // formatting recurses too deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Recipient = ");
        builder.Append(GetAccount().ToString());
        builder.Append(", From = ");
        builder.Append((object)GetSubject());
        builder.Append(", Contents = ");
        builder.Append((object)GetBody());
        builder.Append(", File = ");
        builder.Append(Attachment);
        builder.Append(", TcsWait = ");
        builder.Append(GetCompletionTask());
        return true;
    }

    /// <exclude />
    public static bool operator !=(NotificationMessage left, NotificationMessage right)
    {
        return !(left == right);
    }

    /// <exclude />
    public static bool operator ==(NotificationMessage left, NotificationMessage right)
    {
        // Two nulls are equal; a null left operand never equals a non-null right one.
        return ReferenceEquals(left, right) ||
               !ReferenceEquals(left, null) && left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        unchecked
        {
            // All fields are mutable and hashed, so changing a message while it is a key in a
            // hash-based collection makes it unfindable.
            int hashCode = EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());
            hashCode = (hashCode * -1521134295) + EqualityComparer<ReportKind>.Default.GetHashCode(account);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(fromAddress);
            hashCode = (hashCode * -1521134295) + EqualityComparer<string>.Default.GetHashCode(content);
            hashCode = (hashCode * -1521134295) + EqualityComparer<MimePart>.Default.GetHashCode(file);
            hashCode = (hashCode * -1521134295) +
                       EqualityComparer<TaskCompletionSource<bool>>.Default.GetHashCode(TcsWait);
            return hashCode;
        }
    }

    /// <inheritdoc />
    public override bool Equals(object other)
    {
        // Anything that is not a NotificationMessage becomes null here and compares unequal.
        return Equals(other as NotificationMessage);
    }

    /// <inheritdoc />
    public bool Equals(NotificationMessage other)
    {
        // The wait source is compared by reference, so messages with the same content but separate
        // StartTimeout calls are unequal.
        return ReferenceEquals(this, other) ||
               !ReferenceEquals(other, null) &&
               GetRuntimeType() == other.GetRuntimeType() &&
               EqualityComparer<ReportKind>.Default.Equals(account, other.account) &&
               EqualityComparer<string>.Default.Equals(fromAddress, other.fromAddress) &&
               EqualityComparer<string>.Default.Equals(content, other.content) &&
               EqualityComparer<MimePart>.Default.Equals(file, other.file) &&
               EqualityComparer<TaskCompletionSource<bool>>.Default.Equals(TcsWait, other.TcsWait);
    }

    /// <exclude />
    public NotificationMessage Clone()
    {
        return new NotificationMessage(this);
    }

    /// <exclude />
    public void Deconstruct(out ReportKind recipient, out string from, out string contents, out MimePart file)
    {
        recipient = GetAccount();
        from = GetSubject();
        contents = GetBody();
        file = Attachment;
    }
}
