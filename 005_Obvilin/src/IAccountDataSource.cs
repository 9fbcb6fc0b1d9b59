/*
 * Contract that supplies account settings and a read-only list of account items.
 */
using System.Collections.Generic;

public interface IAccountDataSource
{
    AccountSettings GetAccountSettings();

    IReadOnlyList<AccountItem> GetAccountItems();
}
