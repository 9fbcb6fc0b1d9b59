#nullable enable
using System;
using System.Threading;
using Microsoft.Extensions.Logging;

/// <summary>
/// The service's two databases in its data folder: the client state (node identity, pairing,
/// licence check, settings, IP lists) and the block database (observations, rules, blocks). Each is
/// published once it is open and ready; one that cannot be opened stays null.
/// </summary>
internal sealed class AccountStore
{
    private readonly AppContext appContext;
    private readonly ILoggerFactory loggerFactory;
    private readonly ILogger<AccountStore> logger;
    private readonly ObservableValue<ClientStateDatabase?> currentDatabase = new ObservableValue<ClientStateDatabase?>(null, null);
    private readonly ObservableValue<BlockDatabase?> databases = new ObservableValue<BlockDatabase?>(null, null);

    public AccountStore(AppContext appContext, ILoggerFactory loggerFactory)
    {
        this.appContext = appContext;
        this.loggerFactory = loggerFactory;
        logger = loggerFactory.CreateLogger<AccountStore>();
    }

    public StateObservable<ClientStateDatabase?> CurrentDatabase => currentDatabase.AsObservable();

    public StateObservable<BlockDatabase?> Databases => databases.AsObservable();

    /// <summary>
    /// Opens and migrates both databases; they are closed again when the token is cancelled.
    /// </summary>
    public async void Open(CancellationToken stopping)
    {
        FolderPath folder = appContext.GetDataFolder();
        folder.EnsureDirectory();
        try
        {
            var clientState = new ClientStateDatabase(folder, nameof(ClientStateDatabase) + ".db", logger);
            await clientState.Initialize(loggerFactory);
            currentDatabase.Update(clientState);
            stopping.Register(() => currentDatabase.Update(null));
        }
        catch (Exception e)
        {
            logger.LogError(e, nameof(ClientStateDatabase));
        }
        try
        {
            var blocks = new BlockDatabase(folder, nameof(BlockDatabase) + ".db", logger);
            await blocks.Initialize(loggerFactory);
            databases.Update(blocks);
            stopping.Register(() => databases.Update(null));
        }
        catch (Exception e)
        {
            logger.LogError(e, nameof(BlockDatabase));
        }
    }
}
