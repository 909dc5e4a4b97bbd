/// <summary>
/// Lists three shell types whose underlying values run from zero to two in declaration order.
/// </summary>
public enum ShellType { AP, HE, APCR }
