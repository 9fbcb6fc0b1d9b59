using Microsoft.Extensions.Logging;
using Obvilin.Core.Common.LocalDatabase;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// One named piece of database work: it waits for a free slot of the pool, keeps readers and
/// other disposables open until it ends, and logs how long it took up to each checkpoint unless
/// it is quiet.
/// </summary>
internal sealed class DatabaseScope : IDisposable, IDisposalAnchor
{
    private readonly string name;
    private readonly ILogger logger;
    private readonly bool quiet;
    private readonly SemaphoreSlim pool;
    private readonly ElapsedTimer timer;
    private readonly List<IDisposable> anchored = new List<IDisposable>();
    private int checkpoints;

    public DatabaseScope(string name, ILogger logger, bool readOnly, bool quiet, SemaphoreSlim pool, object syncLock)
    {
        this.name = name;
        this.logger = logger;
        this.quiet = quiet;
        this.pool = pool;
        pool.Wait();
        timer = ElapsedTimer.StartNew();
        if (!quiet)
        {
            logger.LogDebug("Database scope {Name} ({Access}) started", name, readOnly ? "read" : "write");
        }
    }

    public void Add(IDisposable disposable)
    {
        anchored.Add(disposable);
    }

    public void Checkpoint()
    {
        checkpoints++;
        if (!quiet)
        {
            logger.LogDebug("Database scope {Name} checkpoint {Checkpoint} after {Elapsed}", name, checkpoints, timer.Elapsed());
        }
    }

    public void Dispose()
    {
        foreach (var disposable in anchored)
        {
            disposable.Dispose();
        }
        anchored.Clear();
        if (!quiet)
        {
            logger.LogDebug("Database scope {Name} ended after {Elapsed}", name, timer.Elapsed());
        }
        pool.Release();
    }
}
