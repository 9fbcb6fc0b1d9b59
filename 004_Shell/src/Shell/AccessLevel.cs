/*
 * Access levels ordered None, ReadOnly and Admin with ascending numeric values.
 */
namespace Shell;

public enum AccessLevel
{
    None = 0,
    ReadOnly = 1,
    Admin = 2,
}
