/*
 * Base class that stores a key, an owner and a context and returns them through getters. Its
 * constructor is internal, so instances and subclasses can only be created within this assembly.
 */
using System;

public class ScopeBase : ISettingOwner
{
    private readonly String _key;
    private readonly Origin _owner;
    private readonly Context _context;

    internal ScopeBase(String key, Origin owner, Context context)
    {
        _key = key;
        _owner = owner;
        _context = context;
    }

    public String GetKey() => _key;

    public Origin GetOwner() => _owner;

    public Context GetContext() => _context;
}
