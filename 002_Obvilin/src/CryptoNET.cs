using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Resources;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MsgPack.Serialization;
using Obvilin.Client.Core;
using Obvilin.ClientCommon;
using Obvilin.RemoteStatus.Common.Communication;

public sealed class MailDispatcher
{
    public static ConcurrentQueue<MailJob> PendingJobs;

    public static ManualResetEvent WorkAvailable;

    private static readonly ActionBlock<MailJob> jobQueue;

    private static readonly Task completedTask;

    public MailDispatcher()
    {
    }

    static MailDispatcher()
    {
        Action<MailJob> action = ProcessJob;
        ExecutionDataflowBlockOptions options = new()
        {
            MaxDegreeOfParallelism = 1
        };
        jobQueue = new ActionBlock<MailJob>(action, options);
        completedTask = CreateCompletedTask();
    }

    private static void ProcessJob(MailJob job)
    {
        string subject = null;
        try
        {
            var mailMessage = job.GetMessage();
            Settings settings = new(job.GetContext().RepositoryFactory);
            subject = mailMessage.Subject;
            MailSettings mailSettings = CreateMailSettings(settings);
            if (mailSettings == null)
            {
                const int level = 0;
                wLog2.Log("sendMailService.CreateMailItem mailAlert is null", level);
                return;
            }
            string recipients = null;
            switch (job.GetKind())
            {
                case CommandType.LicenseInfo:
                    recipients = settings.SendLicenseInfoTo;
                    break;
                case CommandType.StartStop:
                    recipients = settings.SendStartStopTo;
                    break;
                case CommandType.AddRule:
                    recipients = settings.SendAddRuleTo;
                    break;
                case CommandType.RemoveRule:
                    recipients = settings.SendRemoveRuleTo;
                    break;
                case CommandType.DailyReport:
                    recipients = settings.SendDailyReportTo;
                    break;
                case CommandType.WeeklyReport:
                    recipients = settings.SendWeeklyReportTo;
                    break;
                case CommandType.Test:
                    recipients = job.GetTestRecipient();
                    break;
            }

            const int traceLevel = 0;
            if (string.IsNullOrEmpty(recipients))
            {
                wLog2.Log("sendMailService.CreateMailItem mailAddresses is null or empty", traceLevel);
                return;
            }

            wLog2.Log("sendMailService.CreateMailItem mailAddresses: " + recipients, traceLevel);
            mailMessage.From = new MailAddress(settings.SMTPSenderAddress);
            string[] addresses = SplitRecipients(recipients);
            foreach (var address in addresses)
            {
                mailMessage.To.Add(address);
            }

            MailSenderCrossAppDomain.Send(mailSettings, new RemotableMailMessage(mailMessage), job.TracksCompletion());
        }
        catch (Exception ex)
        {
            string shownSubject = subject ?? "<null>";
            wLog2.Log(string.Format("SendMailQueueService.ProcessQueue error: subject: {0}, data: {1}", shownSubject, ex),
                1);
        }
        finally
        {
            job.Complete();
        }
    }

    internal static string[] SplitRecipients(string recipients)
    {
        string[] value = recipients.Split(new string[2] { ";", "," }, StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<string> source =
            from e in value.Where(delegate(string e) { return !string.IsNullOrWhiteSpace(e); }).Distinct(
                StringComparer.InvariantCultureIgnoreCase)
            select e;
        return source.ToArray();
    }

    private static MailSettings CreateMailSettings(Settings settings)
    {
        int port = settings.SMTPPort;
        string host = settings.SMTPHost;
        bool useSsl = settings.SMTPUseSSL;
        var sslMethod = settings.SMTPUseSSLMethod;
        string senderAddress = settings.SMTPSenderAddress;
        string userName = settings.SMTPUsername;
        string password = settings.GetDecryptedSMTPPassword();
        if (port > 0 && !string.IsNullOrWhiteSpace(host) &&
            !string.IsNullOrWhiteSpace(senderAddress) && senderAddress.Contains("@"))
            return new MailSettings(port, host, useSsl, sslMethod, userName,
                password, senderAddress);
        return null;
    }

    private static Task CreateCompletedTask()
    {
        var taskCompletionSource = new TaskCompletionSource<bool>();
        taskCompletionSource.SetResult(true);
        return taskCompletionSource.Task;
    }

    public static Task EnqueueMail(Obvilin.Client.Universe host, MailMessage message, CommandType kind, bool waitForSending)
    {
        try
        {
            var item = new MailJob(host, message, kind, null, waitForSending);
            jobQueue.Post(item);
            return item.GetCompletionTask();
        }
        catch (Exception)
        {
        }

        return completedTask;
    }

    public sealed class MailJob
    {
        private readonly Obvilin.Client.Universe context;

        private MailMessage message;

        private string testRecipient;

        private CommandType kind;

        private readonly TaskCompletionSource<bool> completion;

        public MailJob(Obvilin.Client.Universe aServiceHost, MailMessage nativeMailMessage, CommandType aMailType, string aMailAddrs = null,
            bool aWaitForSending = false)
        {
            context = aServiceHost;
            message = nativeMailMessage;
            kind = aMailType;
            testRecipient = aMailAddrs;
            if (aWaitForSending) completion = new TaskCompletionSource<bool>();
        }

        public Obvilin.Client.Universe GetContext()
        {
            return context;
        }

        public void Complete()
        {
            if (completion != null) completion.SetResult(true);
        }

        public bool TracksCompletion()
        {
            return completion != null;
        }

        public Task GetCompletionTask()
        {
            return completion == null ? null : completion.Task;
        }

        public MailMessage GetMessage()
        {
            return message;
        }

        public CommandType GetKind()
        {
            return kind;
        }

        public string GetTestRecipient()
        {
            return testRecipient;
        }
    }
}

internal abstract class TypedValueBase : ValueProxy
{
    private Type valueType;

    public abstract object GetElementValue();

    public abstract void SetElementValue(object obj);

    public abstract bool IsSameAs(TypedValueBase obj);

    public TypedValueBase(int aWireType)
        : base(aWireType)
    {
    }

    public Type GetValueType2()
    {
        return valueType;
    }

    public void SetValueType2(Type value)
    {
        valueType = value;
    }
}

internal sealed class Pbkdf2Bytes : DeriveBytes
{
    private byte[] password;

    private byte[] salt;

    private int iterations;

    private readonly KeyedHash hmac = new();

    private readonly byte[] block;

    public Pbkdf2Bytes(byte[] password, byte[] salt, int iterations)
    {
        if (password == null) throw new ArgumentNullException();
        if (salt == null) throw new ArgumentNullException();
        if (iterations < 1) throw new ArgumentException();
        this.password = (byte[])password.Clone();
        this.salt = (byte[])salt.Clone();
        this.iterations = iterations;
        block = new byte[hmac.GetHashSize()];
    }

    private void ComputeBlock(byte[] saltBytes, int iterationCount, byte[] counter, byte[] output, int outputOffset)
    {
        if (saltBytes != null) hmac.Update(saltBytes, 0, saltBytes.Length);
        hmac.Update(counter, 0, counter.Length);
        hmac.Finish(block, 0);
        Buffer.BlockCopy(block, 0, output, outputOffset, block.Length);
        for (int i = 1; i < iterationCount; i++)
        {
            hmac.Update(block, 0, block.Length);
            hmac.Finish(block, 0);
            for (int j = 0; j < block.Length; j++)
                output[outputOffset + j] ^= block[j];
        }
    }

    public override byte[] GetBytes(int cb)
    {
        int hashSize = hmac.GetHashSize();
        var blockCount = (cb + hashSize - 1) / hashSize;
        byte[] counter = new byte[4];
        var result = new byte[blockCount * hashSize];
        int offset = 0;
        hmac.Init(password);
        for (int i = 1; i <= blockCount; i++)
        {
            int index = 3;
            byte digit = default;
            while (true)
            {
                digit = (byte)(counter[index] + 1);
                counter[index] = digit;
                if (digit != 0) break;
                index--;
            }

            ComputeBlock(salt, iterations, counter, result, offset);
            offset += hashSize;
        }

        if (cb < result.Length)
        {
            byte[] trimmed = new byte[cb];
            Buffer.BlockCopy(result, 0, trimmed, 0, cb);
            result = trimmed;
        }

        return result;
    }

    public override void Reset()
    {
        throw new NotSupportedException();
    }
}

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal LocalizedStrings()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
        get
        {
            if (ReferenceEquals(resourceMan, null))
            {
                ResourceManager resourceManager = new("ScdrdATvXMTU0NDU4NDExMw", typeof(LocalizedStrings).Assembly);
                resourceMan = resourceManager;
            }

            return resourceMan;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
        get => resourceCulture;
        set => resourceCulture = value;
    }
}

internal sealed class ScanThresholds : IEquatable<ScanThresholds>
{
    private int ceiling = 255;

    private int windowSize = 12;

    private int burstCount = 96;

    private int retryCount = 10;

    private int batchSize = 4;

    private static readonly ScanThresholds defaultInstance = new();

    public int GetCeiling()
    {
        return ceiling;
    }

    public void SetCeiling(int value)
    {
        ceiling = value;
    }

    public int GetWindowSize()
    {
        return windowSize;
    }

    public void SetWindowSize(int value)
    {
        windowSize = value;
    }

    public int GetBurstCount()
    {
        return burstCount;
    }

    public void SetBurstCount(int value)
    {
        burstCount = value;
    }

    public int GetRetryCount()
    {
        return retryCount;
    }

    public void SetRetryCount(int value)
    {
        retryCount = value;
    }

    public int GetBatchSize()
    {
        return batchSize;
    }

    public void SetBatchSize(int value)
    {
        batchSize = value;
    }

    public static ScanThresholds Default()
    {
        return defaultInstance;
    }

    public override bool Equals(object obj)
    {
        return AreEqual(this, obj as ScanThresholds);
    }

    public bool Equals(ScanThresholds other)
    {
        return AreEqual(this, other);
    }

    public static bool AreEqual(ScanThresholds left, ScanThresholds right)
    {
        if (left == right) return true;
        if (left == null || right == null) return false;
        if (left.GetCeiling() == right.GetCeiling() && left.GetWindowSize() == right.GetWindowSize() &&
            left.GetBurstCount() == right.GetBurstCount() &&
            left.GetRetryCount() == right.GetRetryCount()) return left.GetBatchSize() == right.GetBatchSize();
        return false;
    }

    public override int GetHashCode()
    {
        return ((((-8832819 + GetCeiling().GetHashCode()) * -1521134295 + GetWindowSize().GetHashCode()) * -1521134295 +
                 GetBurstCount().GetHashCode()) * -1521134295 + GetRetryCount().GetHashCode()) * -1521134295 +
               GetBatchSize().GetHashCode();
    }
}

internal abstract class WrapperBase
{
    private readonly int wireType;

    private Type valueType;

    public abstract object GetValue();

    public abstract void SetValue(object obj);

    public abstract WrapperBase CombineWith(WrapperBase obj);

    public abstract WrapperBase CreateCopy();

    protected WrapperBase(int aWireType)
    {
        wireType = aWireType;
    }

    public static WrapperBase CreateWrapper(object aValue, Type aAttribType)
    {
        if (aValue is WrapperBase result) return result;
        if (aAttribType == null)
            if (aValue != null)
                aAttribType = aValue.GetType();
            else
                return new StringCell();
        aAttribType = TypeHelper.GetNonArrayElementType(aAttribType);
        WrapperBase obj;
        switch (TypeHelper.GetTypeCode(aAttribType))
        {
            case 3:
                obj = new StringValue();
                break;
            case 18:
                obj = new DoubleValue();
                break;
            case 26:
                obj = new SingleCell();
                break;
            case 5:
                obj = new ByteHolder();
                break;
            case 9:
                obj = new BooleanCell();
                break;
            case 16:
                obj = new UInt32Cell();
                break;
            case 19:
                obj = new Int32Cell();
                break;
            case 0:
                obj = new UInt16Cell();
                break;
            case 7:
                obj = new LongValue();
                break;
            case 21:
                obj = new LongCell();
                break;
            case 20:
                obj = new ShortValue();
                break;
            case 10:
                obj = new Int16Holder();
                break;
            case 1:
                obj = new SByteValue();
                break;
            case 12:
                obj = new IntPtrCell();
                break;
            case 11:
                obj = new UIntPtrValue();
                break;
            case 14:
                obj = new StringCell();
                if (aValue != null && aValue.GetType() != TypeHelper.ObjectType) obj.SetValueType(aValue.GetType());
                break;
            case 25:
                obj = new DateTimeCell();
                break;
            case 23:
                Enum enumValue = (Enum)(aValue == null
                    ? Activator.CreateInstance(aAttribType)
                    : Enum.ToObject(aAttribType, aValue));
                return new ObjectCell(enumValue);
            case 13:
                StringCell typedCell = new();
                typedCell.SetValueType(aAttribType);
                obj = typedCell;
                break;
            case 6:
                if (aValue == null)
                {
                    if (aAttribType != TypeHelper.VoidType) aValue = Activator.CreateInstance(aAttribType);
                }
                else if (aValue.GetType() != aAttribType)
                {
                    try
                    {
                        aValue = Convert.ChangeType(aValue, aAttribType);
                    }
                    catch
                    {
                    }
                }

                return new GenericValueCell(aValue);
            default:
                obj = new StringCell();
                break;
        }

        if (aValue != null) obj.SetValue(aValue);

        return obj;
    }

    public int GetTypeCode()
    {
        return wireType;
    }

    public Type GetValueType()
    {
        return valueType;
    }

    public void SetValueType(Type value)
    {
        valueType = value;
    }
}

internal abstract class ByteTagBase
{
    public abstract byte GetTag();
}

public sealed class NodeTallyReport : RelayedOrFlowMessageData
{
    private Guid[] nodeIds;

    private TargetTypeTally[] targetTypeTallies;

    [MessagePackMember(0)]
    public Guid[] NodeIDs
    {
        get => nodeIds;
        set => nodeIds = value;
    }

    [MessagePackMember(1)]
    public TargetTypeTally[] TargetTypeTallies
    {
        get => targetTypeTallies;
        set => targetTypeTallies = value;
    }
}

internal sealed class PaddedBlockTransform : IBlockTransform, IDisposable
{
    private ByteSource source;

    private byte[] buffer;

    private readonly int inputBlockSize;

    private readonly int outputBlockSize;

    public PaddedBlockTransform(ByteSource seed)
    {
        if (seed == null) throw new ArgumentNullException();
        if (seed.IsEncrypting()) throw new NotSupportedException();
        source = seed;
        buffer = new byte[seed.GetOutputBlockSize()];
        inputBlockSize = ComputeInputBlockSize();
        outputBlockSize = ComputeOutputBlockSize();
    }

    private int ComputeInputBlockSize()
    {
        return source.GetInputBlockSize();
    }

    private int ComputeOutputBlockSize()
    {
        return source.GetOutputBlockSize() - 10;
    }

    public int GetInputBlockSize() => inputBlockSize;

    public int GetOutputBlockSize() => outputBlockSize;

    public int TransformBlock(byte[] aInStr, int aInOffset, int aInCount, byte[] aOutStr, int aOutOffset)
    {
        return RemovePadding(aInStr, aInOffset, aInCount, aOutStr, aOutOffset);
    }

    private int RemovePadding(byte[] aInStr, int aInOffset, int aInCount, byte[] aOutStr, int aOutOffset)
    {
        int blockSize = source.GetOutputBlockSize();
        byte[] block = buffer;
        source.TransformBlock(aInStr, aInOffset, aInCount, block, 0);
        byte marker = block[0];
        bool badMarker = marker != 2;
        int start = FindSeparator(marker, block, 0, blockSize);
        start++;
        if (badMarker | start < 10)
            throw new InvalidOperationException(
                "Unspecified error in CipherStream.Read(). Possibly bad cipher state or wrong key.");
        int length = blockSize - start;
        Buffer.BlockCopy(block, start, aOutStr, aOutOffset, length);
        return length;
    }

    private static int FindSeparator(byte ch, byte[] array, int start, int length)
    {
        for (int i = start + 1; i != start + length; i++)
            if (array[i] == 0)
                return i;

        return -1;
    }

    public void Dispose()
    {
        if (source != null)
        {
            source.Dispose();
            source = null;
        }
    }
}
